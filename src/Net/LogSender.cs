/*
 * Collects the files written by log4net file appenders in this assembly's repository, skipping any
 * that are unnamed or absent, and copies each into one new zip archive under the app's persistent
 * data folder. The archive name is the log ID the promise resolves with. All work runs
 * synchronously, so the returned promise is already resolved or rejected when Send returns.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using log4net;
using log4net.Appender;
using RSG;

namespace LyricSpeaker.Net
{
    /// <summary>
    /// Sends the log files for support; the promise gives the log ID to tell the support.
    /// No log server is known in this build: the log files are packed into
    /// {persistentDataPath}/SentLogs/{log ID}.zip.
    /// </summary>
    public static class LogSender
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LogSender));

        public static IPromise<string> Send()
        {
            var promise = new Promise<string>();
            try
            {
                var files = LogManager.GetRepository(typeof(LogSender).Assembly).GetAppenders()
                    .OfType<FileAppender>()
                    .Select(appender => appender.File)
                    .Where(file => !string.IsNullOrEmpty(file) && File.Exists(file))
                    .ToArray();
                if (files.Length == 0)
                {
                    // Thrown inside the try, so having no log file ends as a rejected promise
                    // rather than an exception from Send.
                    throw new IOException("No log file");
                }

                // 14 digits of UTC time to the second, a dash, then the first 8 hex digits of a
                // new GUID, so two sends in the same second still get different IDs.
                var id = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                var dir = Path.Combine(Application.persistentDataPath, "SentLogs");
                // Does nothing when the folder already exists.
                Directory.CreateDirectory(dir);
                var zipPath = Path.Combine(dir, id + ".zip");

                using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (var file in files)
                    {
                        var entry = zip.CreateEntry(Path.GetFileName(file));
                        // The log file is still open for writing.
                        using (var input = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var output = entry.Open())
                        {
                            input.CopyTo(output);
                        }
                    }
                }

                log.InfoFormat("Log files packed: id={0}, path={1}", id, zipPath);
                promise.Resolve(id);
            }
            catch (Exception e)
            {
                // Any failure, from finding the appenders to writing the zip, is logged and passed
                // on through the promise instead of being thrown.
                log.Error("Failed to send log files", e);
                promise.Reject(e);
            }
            return promise;
        }
    }
}
