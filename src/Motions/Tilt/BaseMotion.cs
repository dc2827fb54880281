/*
 * Holds the shared state and layout step for one lyric line shown in the tilted view. Subclasses
 * build their text mesh in Init, and the owning layer drives them through Update and OnWordStart.
 * RestyleTextLine splits the line's glyph objects into Paragraph groups, using one group per
 * packed row or a single group. It sums each group's width and word durations, then pushes the
 * groups toward the screen edges. Word fade animations add finished words to
 * _onAnimationCompletedWord, and subclass Update walks that list every frame.
 */
using System;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Tilt
{

    public class BaseMotion : MonoBehaviour
    {
        public float Duration { get; protected set; }

        public float TextLineWidth { get; protected set; }

        public float                       TextLieneHeight { get; protected set; }
        public LyricTextMesh               _text;

        public List<OnAnimationComoletedWord> _onAnimationCompletedWord = new List<OnAnimationComoletedWord>();

        public List<Paragraph>             _paragraphs = new List<Paragraph>();
        public GameObject                  _linesWrapper;

        public int     lineLength = 1;

        public float _scale = 1;

        /// <summary>
        /// Euler angles applied to the whole line container; the right-up angle mirrors the X and Z
        /// rotation of the left-up one.
        /// </summary>
        public static Vector3 LEFTUP_TILT_ANGLE = new Vector3(-19, 37, -14);

        public static Vector3 RIGHTUP_TILT_ANGLE = new Vector3(19, 37, 14);


        public virtual void Init(LyricElement line, SDFFontSubsetAtlas font, TiltType type)
        {
        }

        public string TypeName
        {
            get
            {
                return this.GetType().Name;
            }
        }

        public virtual void OnLineStart(LyricElement el)
        {
        }

        public virtual void OnWordStart(LyricElement el)
        {
        }

        public virtual void SetLevel(float level)
        {
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// Each call appends new groups to _paragraphs without clearing it, so it is meant to run
        /// once per line. The _scale parameter shadows the field and is what each Paragraph is
        /// initialised with.
        /// </summary>
        public void RestyleTextLine(LyricTextMesh text, float _scale, float _moveHolizontal, LyricElement line, int[][] paragraphInfo) 
        {
            if (paragraphInfo != null)
            {
                // With several rows, each inner array lists child indexes for that row, and
                // text[u] is paired with line.Children[u] by the same index. For example,
                // [[0,1],[2]] gives one group of words 0 and 1 and another holding word 2.
                if (paragraphInfo.Length > 1)
                {
                    int s = 0;
                    foreach (var t in paragraphInfo)
                    {
                        var paragraph = new Paragraph();
                        paragraph.Init(_scale);
                        _paragraphs.Add(paragraph);
                        foreach (var u in t)
                        {
                            _paragraphs[s].AddTextMesh(text[u], line.Children[u].Duration);
                        }
                        s++;
                    }
                }
                else 
                {
                    // A single row lands here, as does the fallback array whose only entry is
                    // null. The child transforms are counted in order, so glyph cnt is paired with
                    // lyric child cnt.
                    var paragraph = new Paragraph();
                    paragraph.Init(_scale);
                    _paragraphs.Add(paragraph);
                    int cnt = 0;
                    foreach (Transform item in text.transform)
                    {
                        _paragraphs[0].AddTextMesh(text[cnt], line.Children[cnt].Duration);
                        cnt++;
                    }
                }
            }
            else
            {
                var paragraph = new Paragraph();
                paragraph.Init(_scale);
                _paragraphs.Add(paragraph);
                int cnt = 0;
                foreach (Transform item in text.transform)
                {
                    _paragraphs[0].AddTextMesh(text[cnt], line.Children[cnt].Duration);
                    cnt++;
                }     
            }
            // With two groups, the first moves to the left edge and down by _moveHolizontal in y,
            // and the second moves to the right edge and up. With three groups the outer two do
            // the same and the middle one stays put. One group, or four or more, keep their packed
            // positions. With the chorus value of -0.05, the left group rises 0.05 and the right
            // group drops 0.05.
            int paragraphsCnt = 0;
            foreach (var paragraph in _paragraphs)
            {
                if (_paragraphs.Count == 2)
                {
                    if (paragraphsCnt % 2 == 1)
                    {
                        paragraph.moveRight();
                        paragraph.move(0, -_moveHolizontal);
                    }
                    else
                    {
                        paragraph.moveLeft();
                        paragraph.move(0, _moveHolizontal);
                    }
                }
                if (_paragraphs.Count == 3)
                {
                    if (paragraphsCnt == 2)
                    {
                        paragraph.moveRight();
                        paragraph.move(0, -_moveHolizontal);
                    }
                    else if (paragraphsCnt == 0)
                    {
                        paragraph.moveLeft();
                        paragraph.move(0, _moveHolizontal);
                    }
                }
                paragraphsCnt++;
            }
        }


    }
}
