/*
 * Shows lyric lines on two panels turned toward each other, with every hook running 0.5 s late.
 * The first line is built on the right panel while a black backdrop slides in. A line start that
 * finds the right text already present builds the left panel instead and slides the right text
 * away, destroying it. Words are revealed by sliding each element back by half a screen width: in
 * the right text while _isFirstLine holds, and in the left text after a line end clears it.
 * Cleanup moves the left text up and the backdrop down, then destroys the object.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    class PerspectiveSideBySide : BaseMotion
    {
        /// <summary>
        /// Chooses which text OnWordStart indexes into. OnLineEnd clears it with the same 0.5 s
        /// delay, so it flips only after the first line's words have been handled.
        /// </summary>
        private bool _isFirstLine = true;
        private Text.LyricTextMesh _rightText;
        private Text.LyricTextMesh _leftText;
        private Graphics.ShapeMesh _black;
        public override void OnLineStart(Core.LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () =>
           {
               // The right text also serves as the marker for whether the first panel has been
               // built.
               if (_rightText == null)
               {
                   SetupRight(el);
                   return;
               }

               SetupLeft(el);
           });
        }

        private void SetupRight(Core.LyricElement el)
        {
            var right = NewGameObject("Right");

            _rightText = Text.LyricTextMesh.Create(
                el, Font, 100, Text.LyricTextMeshOrigin.TopLeft, 0);

            _rightText.Color = Color.white;
            // Sets white on the mesh, on each line and on each character.
            foreach (var line in _rightText)
            {
                line.Color = Color.white;
                foreach (var textChar in line)
                    textChar.Color = Color.white;
            }
            SetParent(_rightText.gameObject, right.transform);
            Text.Layout.PackIntoRect(_rightText, 1, Text.HorizontalAlign.Left, H * 1.1f);

            // Fits the text into 40% of the width and 70% of the height, taking the smaller ratio;
            // at 1920x1080 that is a box of 768 by 756 units.
            var scale = Mathf.Min(DefaultScreenWidth * 0.4f / _rightText.Width, (DefaultScreenHeight * 0.7f) / _rightText.Height);
            _rightText.transform.localScale = Vector3.one * scale;

            // Needs el.Next, since the pull-in spans the gap to the next line's start. For a 4 s
            // gap the text starts 40 units out and moves to 0 over 4.1 s.
            var wait = el.Next.Start - el.Start;
            _rightText.transform.localPosition = new Vector3(wait * 10, _rightText.Height * 0.5f * scale);
            LeanTween.moveLocalX(_rightText.gameObject, 0, wait + 0.1f);

            // setup perspective
            right.transform.localEulerAngles = new Vector3(0, 30, 0);

            // Pushes every element half a screen width to the right within the rotated panel,
            // holding it out of place until OnWordStart subtracts the same offset.
            var offset = DefaultScreenWidth * 0.5f;
            foreach (var textElement in _rightText)
            {
                var transform = textElement.transform;
                var localPosition = transform.localPosition;
                localPosition.x += offset;
                transform.localPosition = localPosition;
            }


            _black = NewShapeMesh("Black");
            _black.SharedMaterial.SetInt("_ZWrite", 0);

            _black.Filled = true;
            _black.Color = Color.black;
            var scene = DefaultScreenWidth;
            var o = scene * 0.5f;
            // The rectangle is one screen in size, centered on its own origin, and slides from
            // -w/2 to +w/2, so it ends covering the right half of the screen.
            _black.Rectangle(-o, -DefaultScreenHeight * 0.5f, scene, DefaultScreenHeight);
            _black.transform.localPosition = new Vector3(-o, 0, 0);
            LeanTween.moveLocalX(_black.gameObject, o, 0.15f);
        }

        public void SetupLeft(Core.LyricElement el)
        {
            var left = NewGameObject("Left");

            _leftText = Text.LyricTextMesh.Create(
                el, Font, 100, Text.LyricTextMeshOrigin.TopLeft, 0);

            SetParent(_leftText.gameObject, left.transform);
            Text.Layout.PackIntoRect(_leftText, 1, Text.HorizontalAlign.Right, H * 1.1f);

            var scale = Mathf.Min(DefaultScreenWidth * 0.4f / _leftText.Width, (DefaultScreenHeight * 0.7f) / _leftText.Height);
            _leftText.transform.localScale = Vector3.one * scale;

            // Unlike SetupRight, this falls back to the line's own duration when there is no next
            // line.
            var wait = el.Next != null ? el.Next.Start - el.Start : el.Duration;
            // The text first moves left by its scaled visible width over 0.15 s, then drifts
            // further left at 10 units per second for the rest of the wait.
            var x = -_leftText.VisibleWidth * scale;
            _leftText.transform.localPosition = new Vector3(0, _leftText.Height * 0.5f * scale);
            // At the same moment, the right text slides half a screen width left and is destroyed.
            LeanTween.moveLocalX(_leftText.gameObject, x, 0.15f)
            .setOnComplete(() => { LeanTween.moveLocalX(_leftText.gameObject, x - wait * 10, wait); });

            // remove _rightText
            LeanTween.moveLocalX(_rightText.gameObject, -DefaultScreenWidth * 0.5f, 0.15f)
            .setDestroyOnComplete(true);


            // setup perspective
            left.transform.localEulerAngles = new Vector3(0, -30, 0);

            // This is the same half-width offset as on the right panel, and OnWordStart undoes it.
            var offset = DefaultScreenWidth * 0.5f;

            foreach (var textElement in _leftText)
            {
                var transform = textElement.transform;
                var localPosition = transform.localPosition;
                localPosition.x += offset;
                transform.localPosition = localPosition;
            }
        }

        public override void OnWordStart(Core.LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () =>
            {
                var offset = DefaultScreenWidth * 0.5f;
                // el.Index addresses elements of whichever text is current at that moment.
                var textElement = _isFirstLine ? _rightText[el.Index] : _leftText[el.Index];
                var targetX = textElement.transform.localPosition.x - offset;
                LeanTween.moveLocalX(textElement.gameObject, targetX, 0.1f);
            });
        }

        public override void OnLineEnd(Core.LyricElement el)
        {
            // The delay matches OnWordStart, so words from the first line still reach the right
            // text.
            LeanTween.delayedCall(gameObject, 0.5f, () => { _isFirstLine = false; });
        }


        public override void Cleanup(MotionInfo nextMotionInfo)
        {
            var nextMotionPre = nextMotionInfo == null ? 0 : nextMotionInfo.Pre;
            // Example: with no next motion the exit starts after 0.5 s and lasts 0.2 s.
            var delay = Mathf.Max(0, 0.5f - nextMotionPre);
            LeanTween.delayedCall(gameObject, delay, () =>
            {
                LeanTween.moveLocalY(_leftText.gameObject, DefaultScreenHeight * 1.5f, 0.2f);
                LeanTween.moveLocalY(_black.gameObject, -DefaultScreenHeight, 0.2f)
                    .setOnComplete(() =>
                    {
                        Destroy(gameObject);
                    });
            });

            // The base call schedules its own delayed Destroy as well.
            base.Cleanup(nextMotionInfo);
        }


    }
}
