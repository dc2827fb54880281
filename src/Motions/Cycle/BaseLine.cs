/*
 * Base line component whose UpdateVertex does nothing unless a subclass overrides it.
 */
using UnityEngine;
namespace LyricSpeaker.Motions.Cycle
{
    public class BaseLine : MonoBehaviour
    {
        public virtual void UpdateVertex(Vector3 start, Vector3 end, float lineWidth)
        {
        }
    }
}
