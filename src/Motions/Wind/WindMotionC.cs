/*
 * Shows a lyric element as individual glyph meshes whose spacing keeps widening, then blows them
 * apart sideways while darkening them. StartMotion has the base set up _parent, _el and _con
 * before _MakeTextMesh uses them. _MakeTextMesh then builds one or two rows of single-character
 * meshes and scales the motion to a share of the screen width. The _Show tween raises _showRate,
 * which scales each glyph advance. Every frame Update grows _space and relays the rows through
 * _SetLayoutLine. Once the element's time has passed, _Hide raises _hideRate, which adds a full
 * screen width of spacing and moves the colour from white to black, and the motion destroys itself
 * when that tween completes.
 */
namespace LyricSpeaker.Motions.Wind
{
    using System.Collections.Generic;
    using LyricSpeaker.Core;
    using LyricSpeaker.Motions;
    using LyricSpeaker.Text;
    using UnityEngine;

    public class WindMotionC : WindSubMotion
    {
        /// <summary>
        /// Outer index is the row and matches _meshCon; the inner list holds one mesh per character
        /// in reading order.
        /// </summary>
        private List<List<SDFTextMesh>> _mesh = new List<List<SDFTextMesh>>();
        private List<GameObject> _meshCon = new List<GameObject>();
        private Color _startColor = new Color(1f, 1f, 1f);
        private Color _endColor = new Color(0f, 0f, 0f);
        private float _lineheight = 250f;
        private float _showRate = 0f;
        private float _hideRate = 0f;
        private float _space = 0f;
        private bool _isStart = false;

        public override void StartMotion(Wind parent, LyricElement el, int key)
        {
            base.StartMotion(parent, el, key);
            _MakeTextMesh();
            _Show();
        }

        // Update is called once per frame
        private void Update()
        {
            if (_isStart)
            {
                _space += 0.4f;
                // Example: after 100 frames _space is 40, giving 50 while _hideRate is 0; with a
                // 1920-wide screen and _hideRate 1 it becomes 1970.
                var space2 = 10f + _space + Mathf.Lerp(0f, WindUtils.ScreenSize().width * 1f, _hideRate);
                var scaleX = _showRate;
                _SetLayoutLine(scaleX, space2, _hideRate);
            }
        }

        /// <summary>
        /// Counts characters, not measured widths, for each row and returns the longest;
        /// _MakeTextMesh treats each character as 100 units wide.
        /// </summary>
        private int _MaxTextLength(LyricTextMesh line, int[][] info)
        {
            int num = 0;
            for (int i = 0; i < info.Length; i++)
            {
                int num2 = 0;
                for (int j = 0; j < info[i].Length; j++)
                {
                    int num3 = info[i][j];
                    LyricTextMeshElement lyricTextMeshElement = line[num3];
                    string data = lyricTextMeshElement.Element.Data;
                    num2 += data.Length;
                }
                if (num < num2)
                {
                    num = num2;
                }
            }

            return num;
        }

        private void _MakeTextMesh()
        {
            LyricTextMesh line = LyricTextMesh.Create(_el, _parent.atlas, 100f, LyricTextMeshOrigin.TopLeft, 300f);
            int numLines = 1;
            // Only English elements of 15 or more characters get two rows; every other element
            // stays on one.
            if(_parent.lyricData.Language == "en"){
                if(_el.Data.Length >= 15){
                  numLines = 2;
                }
            }

            // Each info[i] lists indexes into line for the elements on row i.
            int[][] info = Layout.BreakToLines(line, numLines, float.NaN);
            for (int i = 0; i < info.Length; i++)
            {
                GameObject gameObject = new GameObject();
                gameObject.transform.SetParent(_con.transform);
                gameObject.gameObject.layer = _con.layer;
                // Each row container sits _lineheight (250) below the previous one.
                gameObject.transform.localPosition = new Vector3(0f, _lineheight * i * -1, 0f);
                _meshCon.Add(gameObject);

                List<SDFTextMesh> xxx = new List<SDFTextMesh>();
                for (int j = 0; j < info[i].Length; j++)
                {
                    int num = info[i][j];
                    LyricTextMeshElement lyricTextMeshElement = line[num];
                    string data = lyricTextMeshElement.Element.Data;
                    int length = data.Length;
                    for (int k = 0; k < length; k++)
                    {
                        // One mesh per character so the layout can space glyphs individually.
                        var oneText = data.Substring(k, 1);
                        var textMesh = _GetMeshOne(oneText, _parent.atlas);

                        textMesh.transform.SetParent(gameObject.transform);
                        textMesh.gameObject.layer = gameObject.layer;
                        textMesh.gameObject.AddComponent<WindAutoDispose>();
                        textMesh.Color = Color.white;
                        xxx.Add(textMesh);
                    }
                }
                _mesh.Add(xxx);
            }

            // Example: screen width 1920 and English gives 1440 desired; a longest row of 12
            // characters is 1200 units, so the scale is 1.2.
            float baseWidthRate = _parent.lyricData.Language == "en" ? 0.75f : 0.5f;
            var desiredWidth = WindUtils.ScreenSize().width * baseWidthRate;
            var maxLength = _MaxTextLength(line, info);
            var currentWidth = maxLength * 100;
            var scale = desiredWidth / currentWidth;
            this.transform.localScale = new Vector3(scale, scale, scale);

            // The temporary LyricTextMesh only served as the source for text and row breaks; the
            // glyph meshes were created separately.
            Destroy(line.gameObject);
        }

        /// <summary>
        /// Places glyphs left to right from 0. Each advance is MaxWidth times fixRate, plus space
        /// times fixRate between glyphs, plus a hide-driven extra after every glyph. The last
        /// parameter only picks the colour blend.
        /// </summary>
        private void _SetLayoutLine(float fixRate = 1f, float space = 0f, float alpha = 1f)
        {
            var num = _mesh.Count;
            for (int j = 0; j < num; j++)
            {
                Vector3 localPosition = default;
                localPosition = Vector3.zero;
                var lineLength = _mesh[j].Count;
                for (int i = 0; i < lineLength; i++)
                {
                    var textMesh = _mesh[j][i];
                    textMesh.transform.localPosition = new Vector3(localPosition.x, 0f, 0f);
                    localPosition.x += textMesh.MaxWidth * fixRate;
                    if(i != (lineLength - 1)){
                        localPosition.x += space * fixRate;
                    }
                    // Reads the _hideRate field rather than a parameter; Update passes the same
                    // value as alpha anyway.
                    localPosition.x += Mathf.Lerp(0f, space, _hideRate);
                    textMesh.Color = Color.Lerp(_startColor, _endColor, alpha);
                }
                // Shifting the row container by half its total advance centres the row on x = 0.
                _meshCon[j].transform.localPosition = new Vector3(localPosition.x * -0.5f, _meshCon[j].transform.localPosition.y, 0);
            }
            // Raises the block by half of (rows − 1) × 200, so two rows move up 100 and a single
            // row stays at 0.
            _con.transform.localPosition = new Vector3(0f, ((_mesh.Count - 1) * (_lineheight - 50) * 0.5f), 0f);
        }

        private void _Show()
        {
            float time = 0.5f;
            float delay = 0f;
            // Setting _isStart on the tween's start is what lets Update begin laying out.
            LeanTween.value(this.gameObject, 0f, 1f, time).setDelay(delay).setOnStart(() =>
            {
                _isStart = true;
            }).setOnUpdate(delegate (float v)
            {
                _showRate = v;
            }).setOnComplete(_eShowed).setEase(LeanTweenType.easeOutExpo);
        }

        private void _eShowed()
        {
            // Example: element start 10 and next start 13 gives 2 s; starts less than a second
            // apart clamp to 0. Without a next element the element's full duration is used.
            var nextDelay = _el.Duration;
            if (_el.Next != null)
            {
                var nextStart = _el.Next.Start - _el.Start;
                nextDelay = Mathf.Max(0f, nextStart - 1f);
            }
            // Bound to this gameObject, so the LeanTween.cancel in OnDestroy also drops the
            // pending hide.
            LeanTween.delayedCall(this.gameObject, nextDelay, () =>
            {
                _Hide();
            });
        }

        private void _Hide()
        {
            float time = 0.5f;
            float delay = 0f;
            LeanTween.value(this.gameObject, 0f, 1f, time).setDelay(delay).setOnStart(() =>
            {
                _isStart = true;
            }).setOnUpdate(delegate (float v)
            {
                _hideRate = v;
            }).setOnComplete(_eHided).setEase(LeanTweenType.easeInOutExpo);
        }

        private void _eHided()
        {
            // Destroying the GameObject takes the child rows and glyph meshes with it and triggers
            // OnDestroy.
            Destroy(base.gameObject);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Cancels the show, hide and delayed tweens so none of them write to cleared fields
            // afterwards.
            LeanTween.cancel(this.gameObject);
            if (_meshCon != null)
            {
                _meshCon.Clear();
            }
            _meshCon = null;
            if (_mesh != null)
            {
                for (int i = 0; i < _mesh.Count; i++)
                {
                    _mesh[i].Clear();
                }
                _mesh.Clear();
            }
            _mesh = null;
        }


    }
}
