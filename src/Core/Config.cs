// The program's settings, read from {StreamingAssets}/config/<platform>.yaml (sections General and Proxy).
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using log4net.Core;
using YamlDotNet.Serialization;

namespace LyricSpeaker.Core {
    /// <summary>
    /// Load overwrites every property of both sections on each call, so a second Load replaces all
    /// earlier values rather than merging with them.
    /// </summary>
    public static class Config {
        /// <summary>
        /// The deserializer has no naming convention, so YAML keys must match property names
        /// exactly, including this lowercase buildNumber.
        /// </summary>
        public class BuildManifest {
            public string buildNumber { get; set; }
        }

        public static class General {
            public static string ScreenName { get; set; }
            public static string UserAgent { get; set; }
            public static Level LogLevel { get; set; }
            // Seconds without a heartbeat from rekordbox before the program quits.
            public static float HeartbeatTimeout { get; set; }
            // Folders searched for fonts; a leading "~" stands for the user's home folder. The log goes beside the first.
            public static string[] FontDirectoryPaths { get; set; }
            public static BuildManifest Manifest { get; set; }
            public static string DeviceID { get; set; }

            // Reported by the device at run time, not read from the file.
            public static string ProxyVersion { get; set; }
            public static string LibreVersion { get; set; }
            public static string Country { get; set; }
        }

        public static class Proxy {
            public static int OSCReceivePort { get; set; }
            public static string OSCSendHost { get; set; }
            public static int OSCSendPort { get; set; }
            // Milliseconds.
            public static int RequestTimeout { get; set; }
            public static bool UseCache { get; set; }
            public static int CacheDays { get; set; }
            // Megabytes.
            public static int CacheSize { get; set; }
            // Proxy URL for HTTP; empty for none.
            public static string HTTP { get; set; }
        }

        /// <summary>
        /// A missing or unreadable file throws from the StreamReader before any setting changes,
        /// and an unknown log level throws from ParseLevel partway through, after ScreenName and
        /// UserAgent are already set.
        /// </summary>
        public static void Load(string path) {
            ConfigFile file;
            using (var reader = new StreamReader(path)) {
                var deserializer = new DeserializerBuilder().IgnoreUnmatchedProperties().Build();
                // An empty YAML document deserializes to null, so it falls back to an empty
                // ConfigFile and every setting takes its default.
                file = deserializer.Deserialize<ConfigFile>(reader) ?? new ConfigFile();
            }
            // A missing section gives zero numbers, false flags and null strings, apart from the
            // fallbacks applied below.
            var general = file.General ?? new GeneralSection();
            var proxy = file.Proxy ?? new ProxySection();

            General.ScreenName = general.ScreenName;
            General.UserAgent = general.UserAgent;
            // An absent LogLevel means INFO, and an unrecognised name throws FormatException.
            General.LogLevel = ParseLevel(general.LogLevel ?? "INFO");
            General.HeartbeatTimeout = general.HeartbeatTimeout;
            // Each entry has its leading "~" expanded; for example "~/Fonts" becomes the home
            // folder combined with "Fonts". A missing list gives an empty array, never null.
            General.FontDirectoryPaths = (general.FontDirectoryPaths ?? new List<string>()).ConvertAll(ExpandHome).ToArray();
            General.Manifest = general.Manifest ?? new BuildManifest();
            General.DeviceID = general.DeviceID ?? "000000000000";
            // These are cleared so that a reload does not keep values that the device reported
            // earlier.
            General.ProxyVersion = null;
            General.LibreVersion = null;
            General.Country = null;

            Proxy.OSCReceivePort = proxy.OSCReceivePort;
            Proxy.OSCSendHost = proxy.OSCSendHost;
            Proxy.OSCSendPort = proxy.OSCSendPort;
            Proxy.RequestTimeout = proxy.RequestTimeout;
            Proxy.UseCache = proxy.UseCache;
            Proxy.CacheDays = proxy.CacheDays;
            Proxy.CacheSize = proxy.CacheSize;
            // An empty string, not null, means no HTTP proxy, so callers can test its length
            // without a null check.
            Proxy.HTTP = proxy.HTTP ?? "";
        }

        /// <summary>
        /// Trims the name, then looks it up in the level map of the log4net repository for this
        /// assembly; a null result, meaning the name is unknown, becomes a FormatException that
        /// quotes the untrimmed name.
        /// </summary>
        private static Level ParseLevel(string name) {
            var level = LogManager.GetRepository(typeof(Config).Assembly).LevelMap[name.Trim()];
            if (level == null) {
                throw new FormatException(string.Format("Unknown log level \"{0}\"", name));
            }
            return level;
        }

        /// <summary>
        /// Only "~" alone or "~/" followed by a path is expanded; "~name" and "~\" pass through
        /// unchanged. "~" returns the home folder itself, and "~/a/b" combines the home folder with
        /// "a/b".
        /// </summary>
        private static string ExpandHome(string path) {
            if (path == "~" || path.StartsWith("~/", StringComparison.Ordinal)) {
                var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return path.Length == 1 ? home : Path.Combine(home, path.Substring(2));
            }
            return path;
        }

        // The file's layout, as YamlDotNet fills it.
        private class ConfigFile {
            public GeneralSection General { get; set; }
            public ProxySection Proxy { get; set; }
        }

        private class GeneralSection {
            public string ScreenName { get; set; }
            public string UserAgent { get; set; }
            public string LogLevel { get; set; }
            public float HeartbeatTimeout { get; set; }
            public List<string> FontDirectoryPaths { get; set; }
            public BuildManifest Manifest { get; set; }
            public string DeviceID { get; set; }
        }

        private class ProxySection {
            /// <summary>
            /// An absent port stays 0.
            /// </summary>
            public int OSCReceivePort { get; set; }
            public string OSCSendHost { get; set; }
            public int OSCSendPort { get; set; }
            public int RequestTimeout { get; set; }
            public bool UseCache { get; set; }
            public int CacheDays { get; set; }
            public int CacheSize { get; set; }
            public string HTTP { get; set; }
        }
    }
}
