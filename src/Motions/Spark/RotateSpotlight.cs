/*
 * On line start, packs the lyric into a block, centers it and fits it to half the screen, places
 * it left of center over a black backdrop, and adds three white wedge spotlights that open while
 * sweeping a full turn. Update enlarges the text each frame once it exists. Cleanup slides a white
 * rectangle in from the right and then destroys the object.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    class RotateSpotlight : BaseMotion
    {
        private Text.LyricTextMesh _text;

        public override void OnLineStart(Core.LyricElement el)
        {
            _text = Text.LyricTextMesh.Create(el, Font, 100, Text.LyricTextMeshOrigin.TopLeft, 0);
            SetParent(_text.gameObject);
            Text.Layout.PackIntoRect(_text, 4, Text.HorizontalAlign.Left, H * 1.2f);

            // Recenters each line on the bounds center so that scaling grows the block from its
            // middle.
            foreach (var eachLine in _text)
            {
                var transform = eachLine.transform;
                var localPosition = transform.localPosition;
                localPosition -= _text.MeshBounds.center;
                transform.localPosition = localPosition;
            }

            {
                // Takes half of the largest scale that fits the screen, so the block fills at most
                // half the width or half the height.
                var scale = Mathf.Min(
                                   DefaultScreenWidth / _text.MeshBounds.size.x,
                                   DefaultScreenHeight / _text.MeshBounds.size.y) * 0.5f;
                _text.transform.localScale = Vector3.one * scale;
            }

            // The horizontal offset is -0.17 of the width, which is -326.4 units at 1920 wide.
            _text.transform.localPosition = new Vector3(
                (-0.17f + UnityEngine.Random.Range(0.0f, 0.15f) * 0.0f) * DefaultScreenWidth,
                (-0.1f + UnityEngine.Random.Range(-0.05f, -0.05f)) * DefaultScreenHeight);


            var black = NewShapeMesh("Black", null);
            black.Color = Color.black;
            black.Filled = true;
            black.Rectangle(-0.5f, -0.5f, 1, 1);
            // The unit square is scaled to 5% beyond the screen size and placed at z 1.
            black.transform.localScale = new Vector3(DefaultScreenWidth, DefaultScreenHeight, 1) * 1.05f;
            black.transform.localPosition = new Vector3(0, 0, 1);



            // The first spotlight aims at the text, and the other two aim at random points with an
            // extra start angle of 120.
            NewSpotlight(30, _text.transform.localPosition);
            NewSpotlight(-30, new Vector3(UnityEngine.Random.Range(-100, 100), UnityEngine.Random.Range(100, 100)), 120);
            NewSpotlight(145, new Vector3(UnityEngine.Random.Range(-100, 100), UnityEngine.Random.Range(100, 100)), 120);
        }

        /// <summary>
        /// position is an angle in degrees around the center at which the light is placed.
        /// </summary>
        private void NewSpotlight(float position, Vector3 target, float startOffset = 0.0f)
        {
            startOffset += UnityEngine.Random.Range(-5f, 5f);
            var spot = NewShapeMesh("Spotlight");
            spot.Color = Color.white;
            spot.Filled = true;
            spot.MoveTo(0, 0);
            // The wedge length is 1.5 times the screen diagonal, about 3304 at 1920x1080, and a
            // spread of 0.27 opens it about 15 degrees to each side.
            var n = Mathf.Sqrt(DefaultScreenWidth * DefaultScreenWidth + DefaultScreenHeight * DefaultScreenHeight) * 1.5f;
            spot.LineTo(n, n * 0.27f);
            spot.LineTo(n, -n * 0.27f);
            spot.Close();
            // Starts flat with a Y scale of 0; scaleY opens it to full size over 0.6 s.
            spot.transform.localScale = new Vector3(1, 0, 1);

            var ww = DefaultScreenWidth * UnityEngine.Random.Range(0.4f, 0.6f);

            spot.transform.localPosition = new Vector3(
                Mathf.Cos(position * Mathf.Deg2Rad) * ww,
                Mathf.Sin(position * Mathf.Deg2Rad) * ww,
                0);

            var direction = target - spot.transform.localPosition;
            // Turns the wedge's +X axis toward the target.
            var d = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            spot.transform.localEulerAngles = new Vector3(0, 0, d);


            // The offset goes from startOffset to -360 over 0.7 s, so the beam sweeps about one
            // turn and ends pointing at the target again.
            LeanTween.value(spot.gameObject, startOffset, -360, 0.7f)
                .setEase(LeanTweenType.easeInOutSine)
                .setOnUpdate((float v) => { spot.transform.localEulerAngles = new Vector3(0, 0, d + v); });

            LeanTween.scaleY(spot.gameObject, 1, 0.6f)
                .setEase(LeanTweenType.easeInSine);
        }

        public override void Cleanup(MotionInfo nextMotionInfo)
        {
            var nextMotionPre = nextMotionInfo == null ? 0 : nextMotionInfo.Pre;
            // Example: a Pre of 0.2 starts the white wipe after 0.35 s.
            var delay = Mathf.Max(0, 0.54999995f - nextMotionPre);
            LeanTween.delayedCall(gameObject, delay, () =>
           {
               var white = NewShapeMesh("White", null);
               white.Color = Color.white;
               white.Filled = true;
               white.Rectangle(-0.5f, -0.5f, 1, 1);
               white.transform.localScale = new Vector3(DefaultScreenWidth, DefaultScreenHeight, 1);
               // Starts one screen width to the right at z -1, and covers the screen when it
               // reaches 0.
               white.transform.localPosition = new Vector3(DefaultScreenWidth, 0, -1);
               LeanTween.moveLocalX(white.gameObject, 0, 0.15f)
                   .setOnComplete(() => { Destroy(gameObject); });
           });

            base.Cleanup(nextMotionInfo);
        }

        private void Update()
        {
            // _text stays null until OnLineStart has run.
            if (this._text == null)
                return;

            var localScale = this._text.transform.localScale;
            localScale *= 1.0003f;
            this._text.transform.localScale = localScale;
        }
    }
}
