/*
 * An effect made of thirteen small filled circles on a 3×3 lattice, scaled to 100 units. All the
 * circles share one colour material with their parent. Create builds them and sets the starting
 * layout. Switch snaps back to that layout, then runs staggered tweens that move five circles and
 * grow four hidden ones, leaving a different pattern.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Pointer
{
    public class ShapeCircleGrid : Shape
    {
        private Shape[] circles;
        private static readonly LeanTweenType ease = LeanTweenType.easeInOutQuad;

        public static ShapeCircleGrid Create(Transform parent, Color color)
        {
            var m = MaterialLibrary.CreateColor(color, 0);
            var instance = Shape.Create<ShapeCircleGrid>(parent, m);
            instance.SetName("Effect - Circle Grid");
            instance.transform.localScale = UnityEngine.Vector3.one * 100;
            instance.circles = new Shape[13];

            for (var i = 0; i < instance.circles.Length; i++)
            {
                instance.circles[i] = Shape.Create(instance.transform, m)
                    .SetName($"Circle {i}")
                    .DrawCircle(0, 0, 0.2f);
            }

            instance.SetInitialPosition();
            return instance;
        }

        public override Shape Switch(float duration = 0.4f)
        {
            SetInitialPosition();
            StartCoroutine(_Switch(duration));
            return this;
        }

        private void SetInitialPosition()
        {
            // Circles 0–8 fill the lattice at full size. Circles 9–12 sit at (1,0), (2,1), (0,2)
            // and (2,2) with scale 0, invisible until Switch grows them.
            for (int index = 0; index < 9; index++)
            {
                SetCircle(index, index % 3, index / 3, 1);
            }
            SetCircle(9, 1, 0, 0);
            SetCircle(10, 2, 1, 0);
            SetCircle(11, 0, 2, 0);
            SetCircle(12, 2, 2, 0);
        }

        private System.Collections.IEnumerator _Switch(float duration)
        {
            LeanTween.cancel(gameObject);
            // The longest delay is 2.5 thirds, so the last tween ends about 1.17 × duration after
            // the start.
            float third = duration * 0.333f;

            MoveTo(1, third, 0, 0);
            MoveTo(3, third, 1, 1);
            MoveTo(5, third, 2, 0).setDelay(third);
            MoveTo(6, third, 0, 1).setDelay(third * 0.5f);
            MoveTo(8, third, 1, 2).setDelay(third);
            ScaleTo(9, third, 1).setDelay(third);
            ScaleTo(10, third, 1).setDelay(third * 0.5f);
            ScaleTo(11, third, 1).setDelay(third * 2.5f);
            ScaleTo(12, third, 1).setDelay(third * 2f);
            yield return new WaitForSeconds(duration);
        }

        private LTDescr MoveTo(int index, float duration, int x, int y)
        {
            // Returns the tween descriptor so callers can chain setDelay.
            return LeanTween.moveLocal(circles[index].gameObject, GetPosition(x, y), duration).setEase(ease);
        }

        private LTDescr ScaleTo(int index, float duration, float scale)
        {
            return LeanTween.scale(circles[index].gameObject, new Vector3(scale, scale, scale), duration).setEase(ease);
        }

        private void SetCircle(int index, int x, int y, float scale)
        {
            var t = circles[index].transform;
            t.localPosition = GetPosition(x, y);
            t.localScale = new Vector3(scale, scale, scale);
        }

        private static Vector3 GetPosition(int x, int y)
        {
            // Maps lattice indices 0–2 to -0.5, 0 and 0.5 in local units; for example, (2,0) maps
            // to (0.5,-0.5,0).
            return new Vector3(x * 0.5f - 0.5f, y * 0.5f - 0.5f, 0);
        }
    }
}
