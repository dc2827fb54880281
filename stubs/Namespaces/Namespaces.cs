// Stand-ins for DOTween, TextMesh Pro, Utage and Master Audio (not part of this build): src only imports their namespaces.
namespace DG.Tweening {
    internal static class DGTweeningNamespace {
    }
}

namespace TMPro {
    internal static class TMProNamespace {
    }
}

namespace Utage {
    internal static class UtageNamespace {
    }
}

namespace DarkTonic.MasterAudio {
    internal static class MasterAudioNamespace {
    }
}
