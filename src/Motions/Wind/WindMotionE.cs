/*
 * Flies a lyric element in as separate characters that enter from the right one after another,
 * then sweeps them out to the left. _MakeTextMesh computes the scale and records one
 * WindMotionEDelayObj per character in _pre without creating meshes. _Show schedules _Show2 for
 * each record 0.05 s apart within its row; _Show2 builds the glyph, attaches a WindMotionEChara
 * and appends it to _mesh. At 75% of the element's duration _Hide starts every glyph's hide, and
 * the last one's completion destroys the motion. OnDestroy sets _mesh to null, which tells late
 * delayed calls that the motion is gone.
 */
namespace LyricSpeaker.Motions.Wind
{
    using System.Collections.Generic;
    using LyricSpeaker.Core;
    using LyricSpeaker.Motions;
    using LyricSpeaker.Text;
    using UnityEngine;

    public class WindMotionE : WindSubMotion
    {
        private List<List<SDFTextMesh>> _mesh = new List<List<SDFTextMesh>>();
        private List<List<WindMotionEDelayObj>> _pre = new List<List<WindMotionEDelayObj>>();
        private List<GameObject> _meshCon = new List<GameObject>();
        private float _lineheight = 200f;
        private float _letterSpace = 120f;

        public override void StartMotion(Wind parent, LyricElement el, int key)
        {
            base.StartMotion(parent, el, key);
            // English uses tighter 90-unit letter spacing; the row height stays 200.
            if (_parent.lyricData.Language == "en")
            {
                _letterSpace = 90f;
                _lineheight = 200;
            }
            _MakeTextMesh();
            _Show();
            // This call is not tied to the gameObject, so it can fire after destruction; _Hide's
            // null check on _mesh covers that case.
            LeanTween.delayedCall(_el.Duration * 0.75f, () =>
            {
                _Hide();
            });
        }

        // Update is called once per frame
        private void Update()
        {
        }

        /// <summary>
        /// Longest row measured in characters, summed over the elements on that row.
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

        /// <summary>
        /// Character count of the single row lineKey.
        /// </summary>
        private int _LineTextLength(LyricTextMesh line, int[][] info, int lineKey)
        {
            int num = 0;

            int j = lineKey;
            for (int i = 0; i < info[j].Length; i++)
            {
                int num3 = info[j][i];
                LyricTextMeshElement lyricTextMeshElement = line[num3];
                string data = lyricTextMeshElement.Element.Data;
                num += data.Length;
            }

            return num;
        }

        private void _MakeTextMesh()
        {
            LyricTextMesh line = LyricTextMesh.Create(_el, _parent.atlas, 100f, LyricTextMeshOrigin.TopLeft, 300f);
            int numLines = 1;
            if(_parent.lyricData.Language == "en"){
                if(_el.Data.Length >= 15){
                  numLines = 2;
                }
            }
            int[][] info = Layout.BreakToLines(line, numLines, float.NaN);

            var maxLength = _MaxTextLength(line, info);
            // Example: screen 1920 and edgeOffset 60 give 1800; 10 characters at 120 × 1.1 give
            // 1320 units, so the scale is about 1.36.
            float desiredWidth = WindUtils.ScreenSize().width * 1f - (_parent.edgeOffset * 2f);
            float currentWidth = maxLength * (_letterSpace * 1.1f);
            float scale = desiredWidth / currentWidth;
            this.transform.localScale = new Vector3(scale, scale, scale);

            for (int i = 0; i < info.Length; i++)
            {
                GameObject gameObject = new GameObject();
                gameObject.transform.SetParent(_con.transform);
                gameObject.gameObject.layer = _con.layer;
                // Unscaled row width of characters × letter spacing; each glyph uses it to centre
                // its row.
                var lineWidth = _LineTextLength(line, info, i) * _letterSpace;
                // Dividing by scale keeps rows 200 units apart on screen; at scale 2 the local
                // step is 100.
                gameObject.transform.localPosition = new Vector3(0f, (_lineheight * (1f / scale)) * -i, 0f);
                gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
                _meshCon.Add(gameObject);
                var c = 0;

                // Rows get their lists here so _Show2 can append by meshKey even though the glyphs
                // arrive later.
                _mesh.Add(new List<SDFTextMesh>());
                _pre.Add(new List<WindMotionEDelayObj>());
                for (int j = 0; j < info[i].Length; j++)
                {
                    int num = info[i][j];
                    LyricTextMeshElement lyricTextMeshElement = line[num];
                    string data = lyricTextMeshElement.Element.Data;
                    int length = data.Length;
                    for (int k = 0; k < length; k++)
                    {
                        var oneText = data.Substring(k, 1);
                        var delayObj = new WindMotionEDelayObj();
                        // An empty child of the row container per character, destroyed by the
                        // record's Dispose.
                        var tg = new GameObject("tg");
                        tg.transform.SetParent(gameObject.transform);
                        delayObj.text = oneText;
                        delayObj.tg = tg;
                        delayObj.parent = gameObject;
                        delayObj.scale = scale;
                        // The counter runs across all words on the row, so it gives the
                        // character's slot in the whole row.
                        delayObj.wordNum = c;
                        delayObj.lineW = lineWidth;
                        delayObj.meshKey = i;
                        _pre[i].Add(delayObj);
                        c++;
                    }
                }
            }
            // Same vertical centring as the row layout, divided by scale to stay in screen units.
            _con.transform.localPosition = new Vector3(0f, ((_mesh.Count - 1) * (_lineheight - 50) * (1f / scale) * 0.5f), 0f);

            Destroy(line.gameObject);
        }

        private void _Show2(WindMotionEDelayObj delayObj)
        {

            // A null _mesh means the motion was destroyed before this delayed call fired.
            if(_mesh == null){
                return;
            }

            var textMesh = _GetMeshOne(delayObj.text, _parent.atlas);
            textMesh.transform.localPosition = new Vector3(0f, 0f, 0f);
            textMesh.transform.SetParent(delayObj.parent.transform);
            textMesh.gameObject.layer = delayObj.parent.layer;
            textMesh.gameObject.AddComponent<WindAutoDispose>();
            textMesh.Color = Color.white;

            var motion = textMesh.gameObject.AddComponent<WindMotionEChara>();
            // SetMotion parks the glyph off-screen and fixes its slot before Show starts moving
            // it.
            motion.SetMotion(textMesh, delayObj.wordNum, delayObj.scale, delayObj.lineW, _parent, _letterSpace);

            _mesh[delayObj.meshKey].Add(textMesh);

            var motion2 = textMesh.gameObject.GetComponent<WindMotionEChara>();
            motion2.Show();
        }

        private void _Show()
        {
            // Stagger restarts at 0 on each row; for example, the eighth character (j = 7) appears
            // after 0.35 s, and rows run in parallel.
            float parTime = 0.05f;
            var rootPar = _pre.Count;
            for (int i = 0; i < rootPar; i++){
                for(int j = 0; j < _pre[i].Count; j++){
                    // Declared inside the loop, so each scheduled lambda captures its own record.
                    var delObj = _pre[i][j];
                    LeanTween.delayedCall(j * parTime, () =>
                    {
                        _Show2(delObj);
                    });
                }
            }
        }

        private void _Hide()
        {
            if (_mesh != null)
            {
                var num = _mesh.Count;
                for (int lineKey = 0; lineKey < num; lineKey++)
                {
                    for (int wordKey = 0; wordKey < _mesh[lineKey].Count; wordKey++)
                    {
                        var textMesh = _mesh[lineKey][wordKey];
                        if (textMesh != null)
                        {
                            var motion = textMesh.gameObject.GetComponent<WindMotionEChara>();
                            // One-second hide after a 0.01 s delay for every glyph created so far.
                            var inner = motion.Hide(1f, 0.01f, LeanTweenType.easeInOutExpo);
                            // Only the glyph that is currently last in the last row gets the
                            // completion that destroys the motion.
                            if (lineKey == (num - 1) && wordKey == (_mesh[lineKey].Count - 1))
                            {
                                inner.setOnComplete(() =>
                                {
                                    _eHided();
                                });
                            }
                        }
                    }
                }
            }
        }

        private void _eHided()
        {
            Destroy(base.gameObject);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Disposing each record cancels and destroys its child object. Setting _mesh to null
            // stops pending _Show2 calls and a late _Hide.
            if (_meshCon != null)
            {
                _meshCon.Clear();
            }
            _meshCon = null;

            if (_pre != null)
            {
                for(int i = 0; i < _pre.Count; i++){
                    for(int j = 0; j < _pre[i].Count; j++){
                        _pre[i][j].Dispose();
                    }
                    _pre[i].Clear();
                }
                _pre.Clear();
            }
            _pre = null;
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
