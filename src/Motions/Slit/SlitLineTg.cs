/*
 * Marker placed in the wipe prefab; id groups markers per wait line.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Slit
{
    public class SlitLineTg : MonoBehaviour
    {
        public int id;
        void Start()
        {
            
        }
        void Update()
        {
            
        }
    }
}
