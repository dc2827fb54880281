// Stand-in for BestHTTP's logger (BestHTTP is not part of this build): only its level is kept; the stand-in logs nothing.
namespace BestHTTP.Logger {
    public enum Loglevels : byte {
        All,
        Information,
        Warning,
        Error,
        Exception,
        None
    }

    public class HTTPLogger {
        public Loglevels Level { get; set; } = Loglevels.Error;
    }
}
