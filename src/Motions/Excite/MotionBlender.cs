/*
 * Each frame copies Previous's pose when Alpha is at or below 0, or Next's pose when Alpha is at
 * or above 1; in between it lerps position and slerps rotation.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Excite
{
    class MotionBlender : MonoBehaviour
    {
        public Transform Previous { get; set; }
        public Transform Next { get; set; }
        public float Alpha { get; set; }

        void Update()
        {
            if (Alpha <= 0f)
            {
                if (Previous != null)
                {
                    transform.position = Previous.position;
                    transform.rotation = Previous.rotation;
                }
                return;
            }
            else if (Alpha >= 1f)
            {
                if (Next != null)
                {
                    transform.position = Next.position;
                    transform.rotation = Next.rotation;
                }
                return;
            }
            // Mid-blend with either end missing, the transform stays where it was.
            if (Previous != null && Next != null)
            {
                transform.position = Vector3.Lerp(Previous.position, Next.position, Alpha);
                transform.rotation = Quaternion.Slerp(Previous.rotation, Next.rotation, Alpha);
            }
        }
    }
}
