/*
 * Holds numeric settings for the ripple motions and a helper that makes named child GameObjects.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    static class Constants
    {
        public const int CIRCLE_RESOLUTION = 2000;
        public const float CIRCLE_LINE_WIDTH = 0.005f;
        public const float CIRCLE_FOG = 1000.0f;
        public const float CIRCLE_BASE_SCALE = 80.0f;
        public const float ALIGHNE_SQUARE_WIDTH = 200;
        public const float ALIGHNE_SQUARE_HEIGHT = 200;
        public const float CIRCLE_MOVE_SPEED = 0.15f;
        public const float ALPHA_MASK_CIRCLE_RADIUS = 0.7f;
        public const float SPREAD_WORD_FADEOUT_SPEED = 6.0f;
        public const float CENTER_CIRCLE_WORD_WIDTH = 650.0f;
        public const float CENTER_CIRCLE_WORD_HEIGHT = 250.0f;
        public const float ROTATE_CIRCLE_RADIUS = 377.0f;
        public const float CENTER_DOT_RADIUS = 10.0f;

        /// <summary>
        /// The new object takes the parent's layer, so cameras and physics that filter by layer
        /// treat it like its parent. It is then parented with the default SetParent, which keeps
        /// its world transform.
        /// </summary>
        public static GameObject CreateGameObject(Transform parent, string name)
        {
            var gameObject = new GameObject(name)
            {
                layer = parent.gameObject.layer
            };
            gameObject.transform.SetParent(parent);
            return gameObject;
        }

    }
}
