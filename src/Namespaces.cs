// Namespaces that program files import but that hold nothing the build uses.
namespace LyricSpeaker.Syro { }
namespace LyricSpeaker.SkeletalAnimation { }
namespace LyricSpeaker.Utility { }
namespace LyricSpeaker.UI.Components { }
namespace LyricSpeaker.Parameter { }
namespace LyricSpeaker.Unity.Threading { }
namespace LyricSpeaker.Parsers { }
namespace LyricSpeaker.Utils { }
namespace LyricSpeaker.Motions.BlurText { }
namespace LyricSpeaker.Scripts.System { }
namespace LyricSpeaker.Scripts.Service { }
namespace LyricSpeaker.Motions.Common { }
namespace LyricSpeaker.Net { }
namespace MathExt { }
namespace Spark { }
