/*
 * Drops each word of a lyric element up from below the screen and lets it keep rising, each word
 * timed to its own start. The motion is scaled so that its widest word fills the screen width
 * minus edgeOffset on both sides. Each word gets a WindMotionDWord that carries out its motion.
 * Timing is read from _el.Children by the same index as the mesh words, so the two must line up.
 * The last word's callback destroys the whole motion.
 */
namespace LyricSpeaker.Motions.Wind
{
    using System.Collections.Generic;
    using LyricSpeaker.Core;
    using LyricSpeaker.Motions;
    using LyricSpeaker.Text;
    using UnityEngine;

    public class WindMotionD : WindSubMotion
    {
        private List<LyricTextMeshElement> _words = new List<LyricTextMeshElement>();
        
        public override void StartMotion(Wind parent, LyricElement el, int key)
        {
            base.StartMotion(parent, el, key);
            _MakeTextMesh();
            _Show();
        }

        // Update is called once per frame
        private void Update()
        {
        }

        private void _MakeTextMesh()
        {
            LyricTextMesh multiMesh = LyricTextMesh.Create(_el, _parent.atlas, 100f, LyricTextMeshOrigin.TopLeft, 300f);
            multiMesh.transform.SetParent(_con.transform);
            multiMesh.gameObject.layer = base.gameObject.layer;
            // Sets every word and each of its children to white.
            WindUtils.SetColor(multiMesh, Color.white);
            float maxWidth = 0f;
            foreach (var i in multiMesh)
            {
                i.gameObject.AddComponent<WindMotionDWord>();
                i.gameObject.AddComponent<WindAutoDispose>();
                _words.Add(i);
                if(maxWidth < i.Width){
                    maxWidth = i.Width;
                }
            }
            // Example: widest word 800, screen 1920, edgeOffset 60 gives 1800 / 800 = 2.25.
            var desiredWidth = maxWidth;
            var currentWidth = (WindUtils.ScreenSize().width - (_parent.edgeOffset * 2f));
            var scale = currentWidth / desiredWidth;
            this.transform.localScale = new Vector3(scale, scale, scale);

            for (int i = 0; i < _words.Count; i++)
            {
                LyricTextMeshElement word = _words[i];
                // Centres each word horizontally around x = 15 and lifts it by half its visible
                // height.
                word.transform.localPosition = new Vector3((((float)word.VisibleWidth) * -0.5f) + 15, ((float)word.VisibleHeight * 0.5f), 0f);
            }
        }

        private void _Show()
        {
            var ss = WindUtils.ScreenSize();
            for (int i = 0; i < _words.Count; i++)
            {
                LyricTextMeshElement word = _words[i];
                // 90% of the word's offset from the element start, so a word timed 2 s in begins
                // rising after 1.8 s.
                var delay = (((float)_el.Children[i].Start - (float)_el.Start)* 0.9f);

                // Half the gap to the next word's start, or to the next element for the last word;
                // 0.4 s when there is no next element.
                float duration = 0;
                if(i == (_words.Count - 1)){
                    if(_el.Next != null){
                      duration = (((float)_el.Next.Start - (float)_el.Children[i].Start) * 0.5f);
                    }else{
                      duration = 0.4f;
                    }
                }else{
                  duration = (((float)_el.Children[i + 1].Start - (float)_el.Children[i].Start) * 0.5f);
                }
                
                var setupScript = word.gameObject.GetComponent<WindMotionDWord>();
                if (i == (_words.Count - 1))
                {
                    // Only the last word carries the callback, which WindMotionDWord runs after
                    // its follow-on rise ends.
                    setupScript.Show(word.transform.localPosition.y - ss.height, word.transform.localPosition.y, duration, delay, LeanTweenType.easeOutExpo, _eShowed);
                }
                else
                {
                    setupScript.Show(word.transform.localPosition.y - ss.height, word.transform.localPosition.y, duration, delay, LeanTweenType.easeOutExpo);
                }
            }
        }

        private void _eShowed()
        {
            // Reached only after the last word's rise and follow-on drift, so the motion ends
            // there.
            _eHided();
        }

        private void _eHided()
        {
            Destroy(base.gameObject);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            LeanTween.cancel(this.gameObject);
            if (_words != null)
            {
                _words.Clear();
            }
            _words = null;
        }
    }
}
