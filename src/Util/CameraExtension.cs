using UnityEngine;

namespace LyricSpeaker.Util
{
    public static class CameraExtension
    {
        /// <summary>
        /// This method returns the field of view of camera in Horizontal direction.
        /// </summary>
        /// <param name="camera"></param>
        /// <returns>Horizontal FOV</returns>
        public static float GetHFOV(this Camera camera)
        {
            // fieldOfView is vertical, in degrees. E.g. 60° at aspect 16/9 gives about 91.5°.
            return 2.0f * Mathf.Atan(Mathf.Tan(camera.fieldOfView / 2.0f * Mathf.Deg2Rad) * camera.aspect) * Mathf.Rad2Deg;
        }
    }
}
