using UnityEngine;

namespace LyricSpeaker.MotionScript
{
    /// <summary>
    /// The layer camera as seen by the motion script (global "Camera").
    /// Moves, rotates and tweens like any other node.
    /// </summary>
    public class CameraFacade : TransformFacade
    {
        public Camera _camera;
    }
}
