/*
 * Once a word has finished its entrance, Update moves it by a fixed z step and snaps every
 * registered line to the word's x and y, one unit lower in z. SetWord must be called before
 * Update, since the word reference is otherwise unset.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Tilt
{
    public class OnAnimationComoletedWord
    {
        private Transform word;

        private Vector3 vector;

        public void SetWord(Transform _word, float z)
        {
            vector = Vector3.zero;
            word   = _word;
            vector.z = z;
        }
        public void SetLines(Transform _line)
        {
            lines.Add(_line);
        }
        public void Update()
        {
            // The step is applied per frame rather than per second, so the drift speed follows the
            // frame rate.
            word.localPosition += vector;
            foreach (var item in lines)
            {
                item.localPosition = new Vector3(word.localPosition.x, word.localPosition.y, word.localPosition.z - 1);
            }
        }

        private List<Transform> lines = new List<Transform>();
    }
}
