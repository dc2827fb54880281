/*
 * Turns a motion description into a local folder of script files, fetching and unpacking an
 * archive when the requested version is not on disk. GetMotionScriptDirectory looks for an empty
 * marker file named after the version in the motion's folder under MotionsDirectory. If the marker
 * is absent, Download streams the URI into a temp file, Extract copies the folder holding the main
 * script into place, and a new marker is written. Paths built from a type name or version go
 * through CombineWithin, which rejects any that resolve outside their base folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using BestHTTP;
using log4net;
using LyricSpeaker.Core;
using RSG;
using UnityEngine;

namespace LyricSpeaker.MotionScript
{
    public static class MotionScriptManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MotionScriptManager));

        /// <summary>
        /// Each read rebuilds the path and creates the folder if it is absent, so the next read
        /// after ClearCache recreates it. Each motion gets a subfolder named by its type name.
        /// </summary>
        public static string MotionsDirectory {
            get {
                var dir = Path.Combine(Application.persistentDataPath, "motions");
                if (!Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }

                return dir;
            }
        }

        /// <summary>
        /// Built in motions.
        /// </summary>
        public static readonly Dictionary<string, Type> BuiltInMotions = new Dictionary<string, Type>()
        {
            {"cycle", typeof(Motions.Cycle.Cycle)},
            {"depressed", typeof(Motions.Depressed.Depressed)},
            {"excite", typeof(Motions.Excite.Excite)},
            {"happy", typeof(Motions.Happy.Happy)},
            {"hover", typeof(Motions.Hover.Hover)},
            {"pointer", typeof(Motions.Pointer.Pointer)},
            {"relax", typeof(Motions.Relax.Relax)},
            {"ripple", typeof(Motions.Ripple.Ripples)},
            {"sad", typeof(Motions.Sad.Sad)},
            {"slit", typeof(Motions.Slit.Slit)},
            {"slit-mincho", typeof(Motions.Slit.SlitMincho)},
            {"spark", typeof(Motions.Spark.Spark)},
            {"sprint-darkside", typeof(Motions.Sprint.SprintDarkside)},
            {"sprint-lightside", typeof(Motions.Sprint.SprintLightside)},
            {"tilt", typeof(Motions.Tilt.Tilt)},
            {"tough", typeof(Motions.Tough.Tough)},
            {"wind", typeof(Motions.Wind.Wind)},

            {"hover-line", typeof(Motions.Hover.Hover)},
            {"pointer-line", typeof(Motions.Pointer.Pointer)},
            {"raise-line", typeof(Motions.RaiseLine.RaiseLine)},
            {"relax-line", typeof(Motions.Relax.RelaxLine)},
            {"tough-line", typeof(Motions.Tough.ToughLine)},
            {"text-ribbon", typeof(Motions.TextRibbon.TextRibbon)},
            {"text-sprint", typeof(Motions.TextSprint.TextSprintDarkside)},
            {"text-triangle", typeof(Motions.TextTriangle.TextTriangle)},
        };

        public static readonly Dictionary<KeyCode, MotionInfo> OverrideInfo = new Dictionary<KeyCode, MotionInfo>()
        {
            {KeyCode.Alpha1, new MotionInfo() {TypeName = "depressed"}},
            {KeyCode.Alpha2, new MotionInfo() {TypeName = "excite"}},
            {KeyCode.Alpha3, new MotionInfo() {TypeName = "pointer"}},
            {KeyCode.Alpha4, new MotionInfo() {TypeName = "sprint-darkside"}},
            {KeyCode.Alpha5, new MotionInfo() {TypeName = "sad"}},
            {KeyCode.Alpha6, new MotionInfo() {TypeName = "happy"}},
            {KeyCode.Alpha7, new MotionInfo() {TypeName = "tough"}},
            {KeyCode.Alpha8, new MotionInfo() {TypeName = "shout"}},
            {KeyCode.Alpha9, new MotionInfo() {TypeName = "tilt"}},
        };

        /// <summary>
        /// Checks only the BuiltInMotions keys, using the dictionary's default case-sensitive
        /// comparison, so "Happy" is not built in.
        /// </summary>
        public static bool IsBuiltIn(string name) {
            return BuiltInMotions.ContainsKey(name);
        }

        /// <summary>
        /// Resolves with the motion's script folder and also stores it in motion.Directory. A type
        /// name or version that resolves outside its base folder, or a null one, gives a rejected
        /// promise rather than a thrown exception. Example: type name happy with version v2 checks
        /// for the file MotionsDirectory/happy/v2.
        /// </summary>
        public static IPromise<string> GetMotionScriptDirectory(MotionInfo motion) {
            string motionPath;
            string versionPath;
            try {
                motionPath = CombineWithin(MotionsDirectory, motion.TypeName);
                versionPath = CombineWithin(motionPath, motion.Version);
            }
            catch (ArgumentException e) {
                return Promise<string>.Rejected(e);
            }

            // The version marker is a file, not a folder. Its presence means the scripts in
            // motionPath were extracted for this exact version.
            if (File.Exists(versionPath)) {
                // Already exists.
                log.InfoFormat("Hash({0}) doesn't changed. Use current file {1}", motion.Version, motionPath);
                motion.Directory = motionPath;
                return new Promise<string>((resolve, reject) => { resolve(motionPath); });
            }

            log.InfoFormat("Hash updated({0}). Download new motion scripts", motion.Version);
            // The zip is deleted only after a successful extract, and the marker is created last.
            // Extract first deletes the whole motion folder, so markers for older versions go with
            // it and only the new one remains.
            return Download(motion.Uri).Transform(zipPath => {
                var path = Extract(zipPath, motion.TypeName);
                // Cleanup downloaded file.
                File.Delete(zipPath);
                // Set version
                File.Create(CombineWithin(path, motion.Version)).Close();
                return motion.Directory = path;
            });
        }

        

        /// <summary>
        /// Downloads a zip archive.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>Downloaded zip file.</returns>
        public static IPromise<string> Download(Uri uri) {
            // The promise is returned before any data arrives and is settled later from the
            // request callback.
            Promise<string> promise = new Promise<string>();

            // On success the promise resolves with this temp file path; every failure state
            // deletes the file.
            var downloadPath = Path.GetTempFileName();
            var fs = new FileStream(downloadPath, System.IO.FileMode.Create);

            // With UseStreaming on, this callback can run several times. Each run appends the
            // fragments received since the last run and then checks the state. Writing comes
            // before the state check so the final fragments reach the file before Finished closes
            // it.
            var req = new HTTPRequest(uri, (originalRequest, response) => {
                log.DebugFormat("HTTP Status: {0}", originalRequest.State);

                // A null response, as on connection failures, skips the write and goes straight to
                // the state check.
                var streamFragments = response != null ? response.GetStreamedFragments() : null;
                if (streamFragments != null) {
                    // Get fragments
                    for (int i = 0; i < streamFragments.Count; i++) {
                        var fragment = streamFragments[i];
                        log.DebugFormat("{0} bytes write to file {1}", fragment.Length, downloadPath);
                        fs.Write(fragment, 0, fragment.Length);
                    }
                }

                switch (originalRequest.State) {
                    // Downloading has finished, and we can close the stream.
                    case HTTPRequestStates.Finished:
                        fs.Close();
                        // A finished request with a non-success status, such as 404, rejects with
                        // a WebException built from the status code and message.
                        if (response.IsSuccess) {
                            promise.Resolve(downloadPath);
                        }
                        else {
                            // Delete temp
                            File.Delete(downloadPath);
                            log.ErrorFormat("Status={0}, IsSuccess={1}, Message={2}", response.StatusCode,
                                response.IsSuccess, response.Message);
                            promise.Reject(new WebException($"{response.StatusCode}: {response.Message}"));
                        }

                        break;
                    // Every failure state closes and deletes the temp file, then rejects with the
                    // state's name as the exception message.
                    case HTTPRequestStates.Error:
                    case HTTPRequestStates.Aborted:
                    case HTTPRequestStates.ConnectionTimedOut:
                    case HTTPRequestStates.TimedOut:
                        fs.Close();
                        File.Delete(downloadPath);

                        // Something went wrong
                        log.Error("HTTPRequest error: " + originalRequest.State);
                        promise.Reject(new Exception(originalRequest.State.ToString()));
                        break;
                    // Other states, such as still processing, keep the stream open for the next
                    // fragments.
                    default:
                        break;
                }
            });

            req.SetHeader("User-Agent", Config.General.UserAgent);
            req.UseStreaming = true;
            // Fragments arrive in chunks of 1024 * 100 = 102400 bytes.
            req.StreamFragmentSize = 1024 * 100;
            req.Send();
            return promise;
        }

        /// <summary>
        /// Unpacks the zip into a random temp folder, finds the main script at any depth, and
        /// copies the folder that holds it, with its subfolders, to MotionsDirectory/motionName,
        /// replacing any existing copy. It throws IOException for a missing zip or a failed
        /// decompress, and ArgumentException for an empty or outside-reaching name. It throws
        /// ApplicationException when no main script is found.
        /// </summary>
        public static string Extract(string zipPath, string motionName) {
            // Open zip file
            if (!File.Exists(zipPath)) {
                throw new IOException("File not found: " + zipPath);
            }

            if (String.IsNullOrEmpty(motionName)) {
                throw new ArgumentException("motionName is null or empty");
            }
            // Create temp folder
            string extractTo = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(extractTo);
            try {
                // Decompress zip file to temp folder.
                int[] progress = new int[1];
                // Any return value other than 1 counts as failure and is reported together with
                // the code.
                int res = lzip.decompress_File(zipPath, extractTo, progress, null);
                if (res != 1) {
                    throw new IOException(String.Format("lzip.decompress_File error ({0}): {1}", res, zipPath));
                }

                // Search main script file.
                string[] manifestFile = Directory.GetFiles(extractTo, ScriptingBridge.MainScriptFileName, SearchOption.AllDirectories);
                if (manifestFile.Length == 0) {
                    // Validate
                    throw new ApplicationException($"{ScriptingBridge.MainScriptFileName} not found in {zipPath}");
                }

                // The main script's own folder becomes the content root. An archive that wraps
                // everything in an outer folder therefore works like a flat one: for pkg/<main
                // script>, only the contents of pkg are copied. When there are several matches,
                // the first one returned is used.
                var extractedFolder = Path.GetDirectoryName(manifestFile[0]);
                var contentFolder = CombineWithin(MotionsDirectory, motionName);

                // Removing the old folder first, marker included, keeps stale files out and lets
                // the copy below run without overwriting.
                if (Directory.Exists(contentFolder)) {
                    Directory.Delete(contentFolder, true);
                }

                // move to the new path
                log.DebugFormat("Move {0} -> {1}", extractedFolder, contentFolder);
                DirectoryCopy(extractedFolder, contentFolder, true);

                // Delete outer folder
                Directory.Delete(extractedFolder, true);

                // Return content folder (it contains the main script file)
                return contentFolder;
            }
            finally {
                // Delete temp folder
                if (Directory.Exists(extractTo)) {
                    // Runs whether extraction succeeded or threw, so the temp folder never
                    // outlives the call.
                    Directory.Delete(extractTo, true);
                }
            }
        }

        /// <summary>
        /// Joins name onto baseDir and throws ArgumentException unless the resolved full path lies
        /// strictly below baseDir. The separator appended to basePath stops a sibling that shares a
        /// prefix: with base /m/happy, /m/happy2/x fails because it does not start with /m/happy/.
        /// The name ../x fails, and so does a rooted name, which replaces the base in Path.Combine.
        /// An empty name or . resolves to the base itself and also fails.
        /// </summary>
        private static string CombineWithin(string baseDir, string name) {
            var combined = Path.Combine(baseDir, name);
            var basePath = Path.GetFullPath(baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(combined).StartsWith(basePath, StringComparison.Ordinal)) {
                throw new ArgumentException("Invalid name: " + name);
            }

            return combined;
        }

        /// <summary>
        /// Copies the files, then recurses into each subfolder, creating destination folders as
        /// needed. Files are copied without overwrite, so a file of the same name already at the
        /// destination raises IOException.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs) {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists) {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: " + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.       
            if (!Directory.Exists(destDirName)) {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (var file in files) {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs) {
                for (int i = 0; i < dirs.Length; i++) {
                    var subdir = dirs[i];
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Deletes all cached files.
        /// </summary>
        public static void ClearCache() {
            // Delete motions directory
            Directory.Delete(MotionsDirectory, true);
        }
    }
}
