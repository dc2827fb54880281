/*
 * Groups the glyph elements of one packed row so they can be shifted together. Init must be called
 * first because it creates Words. AddTextMesh then sums unscaled width and durations, and the move
 * methods add offsets to each element's local position.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Graphics;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Tilt
{
    public class Paragraph
    {
        public List<LyricTextMeshElement> Words;

        private float Scale { get; set; }

        private float MoveScale { get; set; }

        private float LineWidth;

        public float VisibleHeight { get; set; }

        public float Duration { get; set; }

        public void Init(float scale)
        {
            LineWidth = 0f;
            Scale     = scale;
            Words  = new List<LyricTextMeshElement>();
        }

        public void AddTextMesh(LyricTextMeshElement text, float wordDuration)
        {
            Words.Add(text);
            LineWidth += text.VisibleWidth;
            // Height is overwritten by the last word added. Duration is not reset by Init, so it
            // keeps summing from its default of 0.
            VisibleHeight = text.VisibleHeight;
            Duration += wordDuration;
        }

        public float getLineWidth()
        {
            float w = LineWidth * Scale;
            // MoveScale is set here as a side effect, and moveLeft and moveRight rely on it by
            // calling this method inline. For example, Scale 0.8 gives MoveScale (1+0.2)*1.11 =
            // 1.332.
            MoveScale = (1 + (1 - Scale)) * 1.11f;
            return w;
        }

        public void moveLeft() 
        {
            foreach (var word in Words)
            {
                // The shift is half the unused screen width times MoveScale, which moves the group
                // toward the left edge.
                word.transform.localPosition += new Vector3(-((Screen.width - getLineWidth()) / 2) * MoveScale, 0, 0);
             
            }
        }

        public void moveRight()
        {
            foreach (var word in Words)
            {
                word.transform.localPosition += new Vector3(((Screen.width - getLineWidth()) / 2) * MoveScale, 0, 0);

            }
        }

        public void moveTop(int lineNum)
        {
            foreach (var word in Words)
            {
                // Each word rises by a quarter of the screen height left over after its scaled
                // height.
                word.transform.localPosition += new Vector3(0, ((Screen.height - word.VisibleHeight * Scale) / 4), 0);

            }
        }

        public void move(float x, float y)
        {
            foreach (var word in Words)
            {
                word.transform.localPosition += new Vector3(x, y, 0);
            }
        }

        public void DebugInfo() 
        { 
        
        }
    }
}
