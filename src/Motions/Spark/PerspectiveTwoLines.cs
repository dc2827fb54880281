/*
 * Splits a lyric line into two rows shown on planes angled at ±38 degrees. Half a second after the
 * line starts, a black backdrop drops in and masks for the upper and lower halves are placed. The
 * text is built once and cloned, and each copy hides the characters of one row. The upper copy is
 * right-aligned against a span computed from the camera's field of view, and the lower copy sits
 * at the mirrored point. Cleanup slides the upper mask and the backdrop away, and Update slowly
 * enlarges the whole motion every frame.
 */
using System.Linq;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    class PerspectiveTwoLines : BaseMotion
    {
        private Text.LyricTextMesh _upperText;
        private Text.LyricTextMesh _lowerText;
        private Graphics.ShapeMesh _black;
        private Graphics.ShapeMesh _upperMask;
        public override void OnLineStart(Core.LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () => { Setup(el); });
        }


        private void Setup(Core.LyricElement el)
        {
            var w = DefaultScreenWidth;
            var w2 = DefaultScreenWidth * 0.5f;
            var h = DefaultScreenHeight;
            var h2 = DefaultScreenHeight * 0.5f;
            // add black rect that moves from top to bottom
            _black = NewShapeMesh("Black", Graphics.MaterialLibrary.CreateColor(Color.black, 0));
            _black.Filled = true;
            _black.Rectangle(-w2, -h2, w, h);
            _black.SharedMaterial.SetInt("_ZWrite", 0);
            _black.transform.localPosition = new Vector3(0, h, 0);
            // The rectangle spans -h2 to h2 around its origin, so dropping it from h to -h2 leaves
            // it covering the lower half of the screen.
            LeanTween.moveLocalY(_black.gameObject, -h2, 0.2f);

            // add masks
            _upperMask = NewShapeMesh("UpperMask", Graphics.MaterialLibrary.CreateMask());
            _upperMask.Filled = true;
            // The upper mask covers y from 0 to h2 and drops from 1.5h to 0. The lower mask covers
            // -h2 to 0 and stays where it is.
            _upperMask.Rectangle(-w2, 0, w, h2);
            _upperMask.transform.localPosition = new Vector3(0, h * 1.5f, 0);
            LeanTween.moveLocalY(_upperMask.gameObject, 0, 0.2f);
            var lowerMask = NewShapeMesh("LowerMask", Graphics.MaterialLibrary.CreateMask());
            lowerMask.Filled = true;
            lowerMask.Rectangle(-w2, -h2, w, h2);

            // setup point of world and line
            var fov = Mathf.Atan(Mathf.Tan(DefaultCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * DefaultCamera.aspect * 0.7f);

            var worldPoint = DefaultCamera.transform.position;
            var forward = worldPoint + new Vector3(3000 * Mathf.Tan(fov), 0, 3000);
            var linePoint = Vector3.zero;
            var lineForward = linePoint + new Vector3(Mathf.Cos(-38 * Mathf.Deg2Rad) * 3000, 0, Mathf.Sin(-38 * Mathf.Deg2Rad) * 3000);

            // Rays from the camera at +fov and -fov are intersected in XZ with a line through the
            // origin at -38 degrees, giving p0 and p1, the ends of the span.
            var p0 = MathUtils.IntersectOnXZPlane(worldPoint, forward, linePoint, lineForward);

            forward = worldPoint + new Vector3(3000 * Mathf.Tan(-fov), 0, 3000);
            var p1 = MathUtils.IntersectOnXZPlane(worldPoint, forward, linePoint, lineForward);


            // create upperText
            var upperText = Text.LyricTextMesh.Create(
                el, Font, 100, Text.LyricTextMeshOrigin.TopLeft, 0);
            SetParent(upperText.gameObject);
            // lines[0] and lines[1] are the two rows of character indices and are read further
            // down.
            var lines = Text.Layout.BreakToLines(upperText, 2, H * 1.1f);

            {
                // Fits the text width to the distance between p0 and p1, with the scale capped at
                // 3.8.
                var scale = Mathf.Min(3.8f, Vector3.Distance(p0, p1) / upperText.MeshBounds.size.x);
                upperText.transform.localScale = Vector3.one * scale;
            }

            var lowerText = upperText.Clone();

            // setup upper text
            Text.Layout.Align(upperText, lines, Text.HorizontalAlign.Right);
            // Subtracting a negative offset raises the text above p1 by (0.97H + T) scaled units,
            // which is 95.6 at H 80 and T 18.
            upperText.transform.position = p1 - new Vector3(0, -(H * 0.97f + T) * upperText.transform.localScale.x);
            upperText.transform.localEulerAngles = new Vector3(0, 38, 0);
            upperText.Mask = _upperMask.Mask;

            var right = Vector3.Distance(p0, p1) / upperText.transform.localScale.x;

            // Shifts every element so that the mesh's right edge lands at the span length in local
            // units.
            var d = right - upperText.MeshBounds.max.x;
            foreach (var textElement in upperText)
            {
                var transform = textElement.transform;
                var localPosition = transform.localPosition;
                localPosition.x += d;
                transform.localPosition = localPosition;
            }

            // hide the chars of the second line
            foreach (var index in lines[1])
                upperText[index].transform.localScale = Vector3.zero;


            // setup lower text
            p0.x = -p0.x;
            // Mirroring X moves the anchors to the other side for the -38 degree plane.
            p1.x = -p1.x;
            // The lower copy is raised (1.13H + T) units above the mirrored p0, 108.4 at the
            // defaults, using the upper text's scale.
            lowerText.transform.position = p0 - new Vector3(0, -(H * 1.13f + T) * upperText.transform.localScale.x);
            lowerText.transform.localEulerAngles = new Vector3(0, -38, 0);
            lowerText.Mask = lowerMask.Mask;
            foreach (var line in lowerText)
            {
                line.Color = Color.white;

                foreach (var textChar in line)
                    textChar.Color = Color.white;
            }


            // hide the chars of the first line
            foreach (var index in lines[0])
                lowerText[index].transform.localScale = Vector3.zero;
        }

        public override void Cleanup(MotionInfo nextMotionInfo)
        {
            var nextMotionPre = nextMotionInfo == null ? 0 : nextMotionInfo.Pre;
            // Example: a Pre of 0.2 starts the exit after 0.35 s.
            var delay = Mathf.Max(0, 0.54999995f - nextMotionPre);
            LeanTween.delayedCall(gameObject, delay, () =>
           {
               // The upper mask slides one screen width to the right while the backdrop drops one
               // screen height; the object is destroyed when the drop ends.
               LeanTween.moveLocalX(_upperMask.gameObject, 1080 * DefaultCamera.aspect, 0.15f);
               LeanTween.moveLocalY(_black.gameObject, -1080, 0.15f)
               .setOnComplete(() => { Destroy(gameObject); });
           });

            base.Cleanup(nextMotionInfo);
        }

        private void Update()
        {
            // Grows by 0.03% per frame, compounding, so 1000 frames give about 1.35 times the
            // size.
            var localScale = transform.localScale;
            localScale *= 1.0003f;
            transform.localScale = localScale;
        }

    }
}
