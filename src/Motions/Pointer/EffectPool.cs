/*
 * Creates the effect shapes that Pointer scatters around each line, through the ObjectPool base.
 * New instances alternate between a circle grid and a reactive circle, and their tweens are
 * cancelled when the pool clears them.
 */
using LyricSpeaker.Util;
using UnityEngine;

namespace LyricSpeaker.Motions.Pointer
{
    public class EffectPool : ObjectPool<Shape>
    {
        private int _count;
        private Transform _parent;

        public EffectPool(Transform parent)
        {
            this._parent = parent;
        }

        public override void Dispose()
        {
            base.Dispose();
            _parent = null;
        }

        protected override void OnClear(Shape instance)
        {
            if (instance != null)
            {
                LeanTween.cancel(instance.gameObject);
            }
            base.OnClear(instance);
        }

        protected override Shape CreateInstance()
        {
            // The colour changes every two creations and the shape type every one. For _count 0,
            // 1, 2, 3 this gives a light grid, a light reactive circle, a dark grid and a dark
            // reactive circle.
            var c = _count / 2 % 2 == 0 ? Shape.LIGHT_GRAY : Shape.DARK_GRAY;
            if (_count++ % 2 == 0)
            {
                return ShapeCircleGrid.Create(_parent, c);
            }
            else
            {
                return ShapeReactiveCircle.Create(_parent, c);
            }
        }
    }
}
