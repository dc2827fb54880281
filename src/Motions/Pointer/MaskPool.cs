/*
 * Creates the rectangular stencil masks that Pointer.AnimateTexts slides over new text, using mask
 * id 1. Their tweens are cancelled when the pool clears them.
 */
using UnityEngine;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Pointer
{
    public class MaskPool : ObjectPool<Shape>
    {
        private Transform _parent;

        public MaskPool(Transform parent)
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
            // The filled rectangle is a unit square running down from its origin, since its height
            // is -1. Setting localPosition to a box's top-left and localScale to its size
            // therefore makes the mask cover that box.
            return Shape.CreateMask(_parent, 1)
                .SetName("Mask")
                .DrawRect(0, 0, 1, -1, 0, true);
        }
    }
}
