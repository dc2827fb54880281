/*
 * Keeps the KlakSyphon native plugin's color conversion in step with the project's color space.
 * ApplyCurrentColorSpace turns the conversion on for linear color space and off for any other.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Klak.Syphon
{
    static class SyphonCommon
    {
        #region Color space adapter functions

        [DllImport("KlakSyphon")]
        static extern void Plugin_EnableColorSpaceConversion();

        [DllImport("KlakSyphon")]
        static extern void Plugin_DisableColorSpaceConversion();

        internal static void ApplyCurrentColorSpace()
        {
            if (QualitySettings.activeColorSpace == ColorSpace.Linear)
                Plugin_EnableColorSpaceConversion();
            else
                Plugin_DisableColorSpaceConversion();
        }

        #endregion
    }
}
