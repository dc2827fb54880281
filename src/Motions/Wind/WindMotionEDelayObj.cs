/*
 * Holds what WindMotionE needs to build one character later: text, row container, slot, scale, row
 * width and row index.
 */
namespace LyricSpeaker.Motions.Wind
{
    using UnityEngine;

    public class WindMotionEDelayObj
    {
        public string text;
        public GameObject tg;
        public GameObject parent;
        public int wordNum;
        public float scale;
        public float lineW;
        public int meshKey;

        public void Init()
        {
        }
        /// <summary>
        /// Cancels tweens on the per-character child object, then destroys it and clears the
        /// references.
        /// </summary>
        public void Dispose()
        {
             if(tg != null){
                 LeanTween.cancel(tg);
               Object.Destroy(tg);
                 tg = null;
             }

            parent = null;
        }
    }
}
