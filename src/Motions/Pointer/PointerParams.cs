/*
 * Holds the tunable timings and easing curves of the Pointer motion as an asset. Pointer.Init
 * loads it from RESOURCE_PATH through Resources, and OnDestroy unloads it.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Pointer
{
    public class PointerParams : ScriptableObject
    {
        public const string RESOURCE_PATH = "Motions/Pointer/PointerParams";
        /// <summary>
        /// This equals the literal mask id in MaskPool and the stencil reference in LyricTextPool.
        /// </summary>
        public const int MASK_ID = 1;

        [Tooltip("An easing for camera tween")]
        public AnimationCurve cameraEase;

        [Tooltip("An easing for Pointer pre-move : move to the staring point of the next line")]
        public AnimationCurve pointerPreEase;

        [Tooltip("An easing for Pointer")]
        public AnimationCurve pointerMoveEase;

        /// <summary>
        /// Copied to Sequencer.Offset in Pointer.Init.
        /// </summary>
        [Tooltip("The sequencer offset")]
        public float sequencerOffset;

        /// <summary>
        /// An interlude cycle
        /// </summary>
        [Tooltip("An interlude cycle")]
        [Range(0.2f, 8f)]
        public float
            interludeDuration =
                1.6f;

        /// <summary>
        /// Each pointer switch lasts at most half the line duration, and the switch timer fires
        /// this long before the camera lead ends.
        /// </summary>
        [Tooltip("A duration for the pointer switch animation")]
        [Range(0.1f, 0.6f)]
        public float switchDuration = 0.4f;

        /// <summary>
        /// This is an upper bound; the camera tween also lasts at most 60% of the line or interlude
        /// duration.
        /// </summary>
        [Tooltip("A duration of camera tween")]
        [Range(0.2f, 3f)]
        public float cameraDuration = 1f;
        
        /// <summary>
        /// Measured in screen widths per second while no camera tween is running.
        /// </summary>
        [Tooltip("A baseicaly amount of sliding the camera to the right")]
        [Range(0f, 0.1f)]
        public float cameraBaseMove = 0.03f;

        /// <summary>
        /// This is the share of the camera tween that Pointer waits before starting the next
        /// pointer and mask moves.
        /// </summary>
        [Tooltip("A rate for camera easing almost reach to the end point (but stil moving...)")]
        [Range(0f, 1f)]
        public float cameraAlmostEndRate = 0.35f;
    }
}
