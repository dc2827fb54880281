// Stand-in for UnityEngine's QualitySettings (Unity is not part of this build): the project's colour space, as data.
namespace UnityEngine {
    public enum ColorSpace {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1
    }

    public static class QualitySettings {
        // Unity's default player setting; nothing converts colours since nothing is drawn.
        public static ColorSpace activeColorSpace {
            get { return ColorSpace.Gamma; }
        }
    }
}
