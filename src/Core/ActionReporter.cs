/*
 * Logs what the user and the app did as single Info-level lines tagged "[Action]", all through one
 * log4net logger. Each method formats its arguments into one message and keeps no state between
 * calls. Device, version and build details are read from Config.General each time a method is
 * called.
 */
using LyricSpeaker.Connectors;
using LyricSpeaker.Net;
using log4net;

namespace LyricSpeaker.Core
{
    /// <summary>
    /// Reports what the user and the app did. Analytics is not part of this build (see MainController.InitAnalytics),
    /// so each action is written to the log.
    /// </summary>
    public static class ActionReporter
    {
        /// <summary>
        /// Named after ActionReporter, so all of these lines can be filtered by one logger name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ActionReporter));

        public enum Action
        {
            Start,
            Pause,
            Unpause,
        }

        /// <summary>
        /// query must not be null because its fields are read directly. A null field, such as a
        /// missing album, is written as empty text.
        /// </summary>
        public static void LogPlayControl(Action action, LyricSearchQuery query)
        {
            log.InfoFormat("[Action] PlayControl: action={0}, artist={1}, album={2}, title={3}, duration={4}, source={5}, client={6}",
                action, query.artist, query.album, query.title, query.duration, query.sourceType, query.clientId);
        }

        public static void LogLS9UpgradeState(UpgradeInfo info)
        {
            log.InfoFormat("[Action] LS9Upgrade: state={0}, progress={1}, device={2}, version={3}",
                info.state, info.progress, Config.General.DeviceID, Config.General.LibreVersion);
        }

        public static void LogLIVAUpgradeState(bool needsReboot, float elapsed)
        {
            // A null Manifest leaves the build field empty instead of throwing. elapsed is written
            // with two decimals, so 3.14159 becomes "3.14s".
            log.InfoFormat("[Action] LIVAUpgrade: needsReboot={0}, elapsed={1:F2}s, build={2}",
                needsReboot, elapsed, Config.General.Manifest == null ? null : Config.General.Manifest.buildNumber);
        }

        public static void LogLoadingTime(string category, string label, float seconds)
        {
            // seconds is written with three decimals, so 0.5 becomes "0.500s".
            log.InfoFormat("[Action] LoadingTime: category={0}, label={1}, time={2:F3}s", category, label, seconds);
        }

        public static void LogSearchResult(bool found, int errorCode)
        {
            log.InfoFormat("[Action] SearchResult: found={0}, errorCode={1}", found, errorCode);
        }
    }
}
