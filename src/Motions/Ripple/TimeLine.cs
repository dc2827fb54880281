/*
 * Component holding a single public float time value for other code to set or read.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class TimeLine : MonoBehaviour
    {
        public float Time;
    }
}
