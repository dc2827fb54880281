/*
 * Keeps a fixed background of twelve BG line shapes. Init creates a "drops" container and calls
 * CreateDrops, which instantiates the LineShape prefab, attaches LineMotion in BG mode and parents
 * each drop. FadeOut and FadeIn forward to every drop by index up to dropsize, so they need Init
 * to have run first.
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

    public class Rain : MonoBehaviour
    {
        /// <summary>
        /// Sets the drop count for creation and for the fade loops alike.
        /// </summary>
        private int dropsize = 12; 
        private List<LineMotion> _rainMotions;
        private GameObject       _con;

        public virtual void Init(Tilt parent)
        {
            _rainMotions = new List<LineMotion>();
           
            _con = new GameObject("drops");

            _con.transform.SetParent(transform);
            _con.gameObject.layer = gameObject.layer;

            CreateDrops();

        }

        public void FadeOut()
        {
            for (int i = 0; i < dropsize; i++)
            {
                _rainMotions[i].FadeOut();
            }
        }

        public void FadeIn()
        {
            for (int i = 0; i < dropsize; i++)
            {
                _rainMotions[i].FadeIn();
            }
        }

        public void CreateDrops()
        {
            for (int i = 0; i < dropsize; i++)
            {
                // The prefab is loaded from Resources on every pass, and each drop becomes its own
                // instance.
                var line       = Resources.Load<GameObject>("Motions/Tilt/LineShape");
                var lineObj    = Instantiate(line) as GameObject;
                lineObj.layer  = this.gameObject.layer;
                var lyricDrops = lineObj.AddComponent<LineMotion>();
                lyricDrops.Init(LineType.BG);
                lineObj.transform.SetParent(_con.transform);
                _rainMotions.Add(lyricDrops);
            }
            // Pushes the whole rain object back to z 500, behind the lyric text.
            transform.localPosition = new Vector3(0, 0, 500);
        }
    }
}
