using System;
using System.Collections.Generic;
using UnityEngine;
using Stateless;
using LyricSpeaker;
using LyricSpeaker.Text;
using System.Linq;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Cycle {

    public class MotionG : BaseMotion {

        List<LyricTextExpantedParagraph> _paragraphs = new List<LyricTextExpantedParagraph>();
        List<LyricTextExpantedParagraph> _rotateParagraphs = new List<LyricTextExpantedParagraph>();
        private LyricTextMesh _text;
        private LyricTextMesh _rotateText;

        private PrimitiveLine _centerLine;
        private PrimitiveLine _centerLineSecond;
        public AnimationCurve WordMotionACurve;
        public AnimationCurve SecondWordMotionACurve;
        public AnimationCurve LineMotionInACurve;
        public AnimationCurve LineMotionOutACurve;
        public AnimationCurve RotateMotionACurve;
        public AnimationCurve FadeOutCenterLineACurve;
        private Circle _circle;
        public override void Init(LyricElement line, SDFFontSubsetAtlas font, bool isLangJa = true) {

            _text = LyricTextMesh.Create(line, font, size: 300, LyricTextMeshOrigin.Center, tracking: 0);
            _text.gameObject.layer = gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(transform);
            _text.transform.localPosition = new Vector3(0, 0, 0);

            _rotateText = LyricTextMesh.Create(line, font, size: 300, LyricTextMeshOrigin.Center, tracking: 0);
            _rotateText.gameObject.layer = gameObject.layer;
            _rotateText.Color = Color.white;
            _rotateText.transform.SetParent(transform);
            _rotateText.transform.localPosition = new Vector3(0, 0, 0);

            Duration = (line.Next != null) ? line.Next.Start - line.Start : line.Duration;
            ClampedDuration = Mathf.Min(Duration, 10);

            _text.Alpha = 0;
            _rotateText.Alpha = 0;
            _paragraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
            _rotateParagraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());

            _paragraphs.Last().Init(width: 900, height: 300, leftPadding: IsLangJa ? 0 : 60);
            _rotateParagraphs.Last().Init(width: 900, height: 300, leftPadding: IsLangJa ? 0 : 60);

            _paragraphs.Last().LocalPosition = new Vector3(0, 300, 0);
            _rotateParagraphs.Last().LocalPosition = new Vector3(0, 300, 0);
            _paragraphs.Last().IsMask = false;
            _rotateParagraphs.Last().IsMask = false;
            var length = 1f;
            foreach (var word in _text) {
                if (_paragraphs.Last().Duration >= length && _paragraphs.Count < 2) {
                    _paragraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
                    _paragraphs.Last().Init(width: 900, height: 300, leftPadding: IsLangJa ? 0 : 60);

                    _paragraphs.Last().LocalPosition = new Vector3(0, 300, 0);
                    _paragraphs.Last().IsMask = false;
                }

                _paragraphs.Last().AddWord(word);

            }
            foreach (var word in _rotateText) {
                if (_rotateParagraphs.Last().Duration >= length && _rotateParagraphs.Count < 2) {
                    _rotateParagraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
                    _rotateParagraphs.Last().Init(width: 900, height: 300, leftPadding: IsLangJa ? 0 : 60);

                    _rotateParagraphs.Last().LocalPosition = new Vector3(0, 300, 0);
                    _rotateParagraphs.Last().IsMask = false;
                }
                _rotateParagraphs.Last().AddWord(word);

            }

            var z = 0;
            foreach (var para in _paragraphs) {
                para.LocalPosition = new Vector3(0, 0, 0);
                _rotateParagraphs[z].LocalPosition = new Vector3(0, 0, 0);
                z++;
            }

            _circle = MotionCycleGraphics.CreateCircleMesh(transform);
            _centerLine = MotionCycleGraphics.CreatePrimitiveLine(transform);
            _centerLineSecond = MotionCycleGraphics.CreatePrimitiveLine(transform);

            WordMotionACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() { new List<float>() { 0, 0, 0, 5.965033f, 5.965033f },new List<float>(){ 0, 0.2740572f, 0.8081776f, 1.425065f, 1.425065f },new List<float>(){ 1, 0.3402796f, 0.8799496f, 0.8066814f, 0.6691667f },new List<float>(){ 0, 0.5081267f, 0.9625344f, 0.1066923f, 0.1066923f },new List<float>(){ 0, 1, 1, 0.1010743f, 0.1010743f } });
            LineMotionInACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() { new List<float>() { 0, 0, 0, 5.965033f, 5.965033f },new List<float>(){ 0, 0.2740572f, 0.8081776f, 1.425065f, 1.425065f },new List<float>(){ 1, 0.3402796f, 0.8799496f, 0.8066814f, 0.6691667f },new List<float>(){ 0, 0.5081267f, 0.9625344f, 0.1066923f, 0.1066923f },new List<float>(){ 0, 1, 1, 0.1010743f, 0.1010743f } });
            LineMotionOutACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() { new List<float>() { 0, 0, 0, 0, 0 },new List<float>(){ 0, 0.6618443f, 0.2641125f, 1.280308f, 1.280308f },new List<float>(){ 0, 1, 1, 2.363108f, 2.363108f } });
            SecondWordMotionACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() { new List<float>() { 0, 0, 0, 4.777132f, 4.777132f },new List<float>(){ 0, 0.1898648f, 0.6793001f, 2.914099f, 2.914099f },new List<float>(){ 1, 0.2552805f, 0.8140448f, 1.317414f, 1.489499f },new List<float>(){ 1, 0.3246411f, 0.8812761f, 0.5603374f, 0.487703f },new List<float>(){ 1, 0.6274351f, 0.9527262f, 0.1510978f, 0.1510978f },new List<float>(){ 0, 1, 1, 0.1956497f, 0.1956497f } });
            RotateMotionACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() { new List<float>() { 0, 0, 0, 0.2981274f, 0.2981274f },new List<float>(){ 0, 0.4772554f, 0.6811066f, 1.354516f, 1.354516f },new List<float>(){ 0, 1, 1, -0.03844075f, -0.03844075f } });
            FadeOutCenterLineACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() { new List<float>() { 0, 0, 0, 2.979313f, 2.979313f },new List<float>(){ 0, 1, 1, 0.5112923f, 0.5112923f } });
            var wordCount = 0;
            foreach (var word in _paragraphs.First().Words) {
                wordCount += word.ChildCount;
            }
            if (wordCount < 12 && _paragraphs.First().Duration > 1 && _paragraphs.First().Duration > 1 && _paragraphs.Count == 2 && _paragraphs.Last().Words.Count >= 2) {

                StartFirstLineAnimatrion(_paragraphs.First(), _paragraphs.First().Duration);

            }

            LeanTween.delayedCall(gameObject, ClampedDuration, () => {
                Destroy(gameObject);
            });
        }



        public void StartFirstLineAnimatrion(LyricTextExpantedParagraph paragraph, float duration) {


            SetSecondLineStyle(_rotateParagraphs.Last());
            //0~70%
            var textDuration = duration * 0.7f;
            var cumDuration = Mathf.Min(duration * 0.3f, 1);

            paragraph.LocalPosition = Vector3.zero;
            paragraph.Alpha = 0;

            var height = paragraph.VisibleHeight;
            var width = paragraph.VisibleWidth;

            var start = new Vector3(paragraph.VisibleWidth / 2, 0, 0);
            var end = new Vector3(-paragraph.VisibleWidth / 2, 0, 0);

            foreach (var w in paragraph.Words) {
                foreach (var c in w) {

                    c.GetOrAddComponent<RotateFadeInWord>().Init(start, c.transform.position, textDuration, 0, WordMotionACurve, _text.transform);

                }
            }

            var waitTime = (duration - cumDuration);

            _rotateParagraphs.Last().FadeInRandom(cumDuration * 0.9f, duration - cumDuration);

            LeanTween.value(gameObject, 0, 1, cumDuration).setDelay(waitTime).setOnUpdate((v) => {
                var angle = Vector3.Lerp(new Vector3(0, 0, 0), new Vector3(0, 0, 315), RotateMotionACurve.Evaluate(v));
                gameObject.transform.eulerAngles = angle;
                _centerLineSecond.RotateEuler = angle;
            }).setOnComplete(() => {
                gameObject.transform.eulerAngles = Vector3.zero;
                StartSecondLineAnimation(_paragraphs.Last(), Mathf.Min(_paragraphs.Last().Duration, 3));
            });

            paragraph.FadeOutRandom(cumDuration, duration - cumDuration, false);

            _centerLine.UpdateVertex(Vector3.zero, Vector3.zero, 3);
            var textMoveDuration = duration * 0.38f;
            LeanTween.value(_centerLine.gameObject, 0, 1, textMoveDuration)
                .setOnUpdate((v) => {
                    var vStart = Vector3.Lerp(start, end, LineMotionInACurve.Evaluate(v));
                    var vEnd = Vector3.Lerp(start, end, LineMotionOutACurve.Evaluate(v));

                    _centerLine.UpdateVertex(vStart, vEnd, 0);
                });
            LeanTween.value(_centerLineSecond.gameObject, 0, 1, duration * 0.2f)
                .setOnUpdate((v) => {
                    var vEnd = Vector3.Lerp(start, end, LineMotionInACurve.Evaluate(v));

                    _centerLineSecond.UpdateVertex(vEnd, start, 0);
                }).setDelay(duration * 0.6f);

            _circle.Radius = 14;
            Vector3 diffCenterPos = new Vector3(-20, 0, 0);
            LeanTween.value(_circle.gameObject, 0, 1, duration)
                .setOnUpdate((v) => {
                    _circle.transform.localPosition = Vector3.Lerp(start, end + diffCenterPos, LineMotionInACurve.Evaluate(v));
                });
            LeanTween.value(_circle.gameObject, 0, 1, cumDuration * 0.1f)
                .setOnUpdate((v) => {
                    var r = Mathf.Lerp(14, 0.01f, v);
                    _circle.Radius = r;
                    _circle.UpdateCircle();
                }).setDelay(duration * 0.8f - cumDuration);

            for (var i = 0; i < 4; i++) {
                float y = UnityEngine.Random.Range(height * 0.6f, height * 1.0f);
                y *= (i % 2) == 0 ? -1 : 1;
                float x2 = UnityEngine.Random.Range(width * 0.3f, width * 0.5f);
                float x1 = UnityEngine.Random.Range(0, -width * 0.5f);

                var rLine = MotionCycleGraphics.CreatePrimitiveLine(transform);
                var from = new Vector3(x2, y, 0);
                var to = new Vector3(x1, y, 0);
                var d = duration * UnityEngine.Random.Range(0.3f, 0.6f);
                var delay = duration * 0.8f - d;
                delay = UnityEngine.Random.Range(0, delay);
                rLine.GetOrAddComponent<FadeInLineMotion>().Init(from, to, d, delay, LineMotionInACurve, LineMotionOutACurve);

            }
            for (var i = 0; i < 3; i++) {
                float y = UnityEngine.Random.Range(height * 0.6f, height * 1.0f);
                y *= (i % 2) == 0 ? -1 : 1;
                float x2 = UnityEngine.Random.Range(width * 0.3f, width * 0.5f);
                float x1 = UnityEngine.Random.Range(0, -width * 0.5f);

                var rLine = MotionCycleGraphics.CreatePrimitiveDashLine(transform);
                var from = new Vector3(x2, y, 0);
                var to = new Vector3(x1, y, 0);
                var d = duration * UnityEngine.Random.Range(0.3f, 0.6f);
                var delay = duration * 0.8f - d;
                delay = UnityEngine.Random.Range(0, delay);
                rLine.GetOrAddComponent<FadeInLineMotion>().Init(from, to, d, delay, LineMotionInACurve, LineMotionOutACurve);

            }
        }



        public void StartSecondLineAnimation(LyricTextExpantedParagraph paragraph, float duration) {
            _rotateText.Alpha = 0;
            if (paragraph.Words.Count < 2) {
                return;
            }
            foreach (var w in paragraph.Words) {
                w.transform.localEulerAngles = Vector3.zero;
                w.transform.localPosition = Vector3.zero;
            }
            paragraph.Alpha = 1;
            if (paragraph.Words.Count >= 2) {

                int splitIndex = Mathf.CeilToInt(paragraph.Words.Count / 2f);
                var newParagraphs = new List<LyricTextExpantedParagraph>();
                newParagraphs.Add(Constants.CreateGameObject(transform, "new paragraph").AddComponent<LyricTextExpantedParagraph>());

                newParagraphs.Last().transform.localEulerAngles = Vector3.zero;
                newParagraphs.Last().Init(width: 800, height: 200, leftPadding: IsLangJa ? 0 : 60);
                newParagraphs.Last().LocalPosition = new Vector3(0, 0, 0);
                newParagraphs.Last().IsMask = false;

                int wordIndex = 0;
                foreach (var word in paragraph.Words) {
                    newParagraphs.Last().AddWord(word);
                    wordIndex++;

                    if (wordIndex == splitIndex && newParagraphs.Count < 2) {

                        newParagraphs.Add(Constants.CreateGameObject(transform, "new paragraph").AddComponent<LyricTextExpantedParagraph>());

                        newParagraphs.Last().Init(width: 800, height: 200, leftPadding: IsLangJa ? 0 : 60);
                        newParagraphs.Last().transform.localEulerAngles = Vector3.zero;
                        newParagraphs.Last().LocalPosition = new Vector3(0, 0, 0);
                        newParagraphs.Last().IsMask = false;
                        wordIndex = 0;
                    }
                }

                //Scale
                var scale = Mathf.Min(newParagraphs.First().Scale, newParagraphs.Last().Scale);
                foreach (var p in newParagraphs) {
                    p.UpdateScale(scale);
                }
                paragraph.UpdateScale(scale);

                paragraph.LocalPosition = Vector3.zero;

                var finalPositions = new List<Vector3>();
                foreach (var w in paragraph.Words) {
                    finalPositions.Add(w.transform.localPosition);
                }

                var paddingCenter = 150;
                if (Mathf.Abs(newParagraphs.First().VisibleWidth - newParagraphs.Last().VisibleWidth) > paddingCenter
                 || newParagraphs.First().VisibleWidth > 500
                 || newParagraphs.Last().VisibleWidth > 500) {
                    var width = (newParagraphs.First().VisibleWidth + newParagraphs.Last().VisibleWidth) * 0.9f;
                    int index = 0;
                    var firstX = -width / 2.0f;
                    foreach (var w in newParagraphs.First().Words) {

                        var currentPos = w.transform.localPosition;
                        firstX += w.VisibleWidth * w.transform.localScale.x / 2.0f;
                        finalPositions[index] = new Vector3(firstX, newParagraphs.First().VisibleHeight / 2.0f, currentPos.z);
                        index++;
                        firstX += w.VisibleWidth * w.transform.localScale.x / 2.0f;
                    }
                    var y = (width / 2.0f) - newParagraphs.Last().VisibleWidth;

                    foreach (var w in newParagraphs.Last().Words) {
                        var currentPos = w.transform.localPosition;
                        y += w.VisibleWidth * w.transform.localScale.x / 2.0f;
                        finalPositions[index] = new Vector3(y, -newParagraphs.First().VisibleHeight / 2.0f, currentPos.z);
                        y += w.VisibleWidth * w.transform.localScale.x / 2.0f;
                        index++;
                    }

                }

                newParagraphs.First().LocalPosition = new Vector3(newParagraphs.First().VisibleWidth / 2.0f, newParagraphs.First().VisibleHeight / 2.0f, 0);
                newParagraphs.Last().LocalPosition = new Vector3(-newParagraphs.Last().VisibleWidth / 2.0f, -newParagraphs.Last().VisibleHeight / 2.0f, 0);

                var firstCumDuration = duration * 0.2f;
                var firstMoveDuration = (duration - firstCumDuration);
                var start = _centerLineSecond.Start;
                var end = _centerLineSecond.End;
                LeanTween.value(_centerLineSecond.gameObject, 0, 1, firstCumDuration).setOnUpdate((v) => {
                    var x = Vector3.Lerp(start, end, FadeOutCenterLineACurve.Evaluate(v));
                    _centerLineSecond.UpdateVertex(x, end, 0);
                });
                wordIndex = 0;
                foreach (var np in newParagraphs) {

                    foreach (var w in np.Words) {
                        {
                            var startpos = w.transform.localPosition;
                            var endpos = finalPositions[wordIndex];
                            LeanTween.value(w.gameObject, 0, 1, firstMoveDuration).setDelay(firstCumDuration).setOnUpdate((v) => {
                                w.transform.localPosition = Vector3.Lerp(startpos, endpos, SecondWordMotionACurve.Evaluate(v));
                            });
                        }
                        wordIndex++;

                    }
                }
                LeanTween.delayedCall(gameObject, duration * 0.85f, () => {
                    foreach (var p in newParagraphs) {
                        LeanTween.value(gameObject, 1, 0, duration * 0.15f).setOnUpdate((v) => {
                            p.Alpha = v;
                        });
                    }
                });

            }
        }

        public void SetSecondLineStyle(LyricTextExpantedParagraph paragraph) {
            if (paragraph.Words.Count < 2) {
                return;
            }
            foreach (var w in paragraph.Words) {
                w.transform.localEulerAngles = Vector3.zero;
                w.transform.localPosition = Vector3.zero;
            }
            paragraph.Alpha = 1;
            if (paragraph.Words.Count >= 2) {

                int splitIndex = Mathf.CeilToInt(paragraph.Words.Count / 2f);
                var newParagraphs = new List<LyricTextExpantedParagraph>();
                newParagraphs.Add(Constants.CreateGameObject(transform, "new paragraph").AddComponent<LyricTextExpantedParagraph>());

                newParagraphs.Last().transform.localEulerAngles = Vector3.zero;
                newParagraphs.Last().Init(width: 800, height: 200, leftPadding: IsLangJa ? 0 : 60);
                newParagraphs.Last().LocalPosition = new Vector3(0, 0, 0);
                newParagraphs.Last().IsMask = false;

                int wordIndex = 0;
                foreach (var word in paragraph.Words) {
                    newParagraphs.Last().AddWord(word);
                    wordIndex++;

                    if (wordIndex == splitIndex && newParagraphs.Count < 2) {

                        newParagraphs.Add(Constants.CreateGameObject(transform, "new paragraph").AddComponent<LyricTextExpantedParagraph>());

                        newParagraphs.Last().Init(width: 800, height: 200, leftPadding: IsLangJa ? 0 : 60);
                        newParagraphs.Last().transform.localEulerAngles = Vector3.zero;
                        newParagraphs.Last().LocalPosition = new Vector3(0, 0, 0);
                        newParagraphs.Last().IsMask = false;
                        wordIndex = 0;
                    }
                }
                {
                    //Scale
                    var scale = Mathf.Min(newParagraphs.First().Scale, newParagraphs.Last().Scale);
                    foreach (var p in newParagraphs) {
                        p.UpdateScale(scale);
                        p.Alpha = 1;
                    }
                    paragraph.UpdateScale(scale);

                    paragraph.LocalPosition = Vector3.zero;
                    {
                        newParagraphs.First().LocalPosition = new Vector3(newParagraphs.First().VisibleWidth / 2.0f, newParagraphs.First().VisibleHeight / 2.0f, 0);
                        newParagraphs.Last().LocalPosition = new Vector3(-newParagraphs.Last().VisibleWidth / 2.0f, -newParagraphs.Last().VisibleHeight / 2.0f, 0);
                    }
                }
            }
            _rotateText.transform.eulerAngles = new Vector3(0, 0, 45);
        }

        private void Update() {
            if (Input.GetKeyDown("d")) {
                MotionCycleGraphics.DebugLogAnimationCurve(WordMotionACurve, "wordmotion");
                MotionCycleGraphics.DebugLogAnimationCurve(LineMotionInACurve, "linemotion");
                MotionCycleGraphics.DebugLogAnimationCurve(LineMotionOutACurve, "linemotion out");
                MotionCycleGraphics.DebugLogAnimationCurve(SecondWordMotionACurve, "SecondWordMotion");
                MotionCycleGraphics.DebugLogAnimationCurve(RotateMotionACurve, "rotate");
                MotionCycleGraphics.DebugLogAnimationCurve(FadeOutCenterLineACurve, "fadeout centerline");

            }
            if (Input.GetKeyDown("s")) {
                StartFirstLineAnimatrion(_paragraphs.First(), _paragraphs.First().Duration);
                LeanTween.delayedCall(gameObject, _paragraphs.First().Duration, () => {
                    StartSecondLineAnimation(_paragraphs.Last(), Mathf.Min(_paragraphs.Last().Duration, 3));
                });


            }
        }

    }
}
