/*
 * Holds a z offset that starts at a random value between 3 and 5, and each Update eases it 10% of
 * the way toward 0.5.
 */
using UnityEngine;
using System;

namespace LyricSpeaker.Motions.Tilt
{
    public class BaseWordMotion
    {
        public Vector3 MoveVec = new Vector3(0, 0, UnityEngine.Random.Range(5f, 3f));
        public void Update()
        {
            MoveVec += (new Vector3(0, 0, 0.5f) - MoveVec) * 0.1f;
        }
    }
}
