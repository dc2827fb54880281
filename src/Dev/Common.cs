/*
 * Polls a directory tree for file changes, and dumps lyric line timings as JSON and the scene
 * hierarchy as a text tree for debugging. Watch stops any earlier polling coroutine and snapshots
 * each file's last write time. Then, every PollingInterval seconds, it takes a new snapshot and
 * invokes OnChange when that snapshot differs. The dump helpers are static and keep no state.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LyricSpeaker.Core;
using UnityEngine;

namespace LyricSpeaker.Dev
{
    public class FileWatcher : MonoBehaviour
    {
        public float PollingInterval { get; set; }

        public Action OnChange;

        private Coroutine _watching = null;

        public void Watch(string path)
        {
            // The directory check runs after Stop, so a failing call still ends the previous
            // watch.
            Stop();
            if (!Directory.Exists(path))
            {
                throw new System.ArgumentException("Directory not found: " + path);
            }

            _watching = StartCoroutine(DoWatch(path));
        }

        public void Stop()
        {
            if (_watching != null)
            {
                StopCoroutine(_watching);
            }
        }

        private IEnumerator DoWatch(string path)
        {
            var lastUpdate = GetLastUpdateTimes(path);
            while (true)
            {
                yield return new WaitForSeconds(PollingInterval);

                var newUpdate = GetLastUpdateTimes(path);
                // A count difference catches added or removed files. Except over the path and time
                // pairs catches a changed write time, or a rename that leaves the count unchanged.
                if ((lastUpdate.Count != newUpdate.Count) || lastUpdate.Except(newUpdate).Any())
                {
                    lastUpdate = newUpdate;

                    if (OnChange != null)
                    {
                        OnChange();
                    }
                }
            }
        }

        /// <summary>
        /// Covers files in all subfolders. If the directory is gone at a later poll, the exception
        /// is thrown inside the coroutine.
        /// </summary>
        private Dictionary<string, DateTime> GetLastUpdateTimes(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                throw new ArgumentException("Directory not found");
            }

            var result = new Dictionary<string, DateTime>();

            foreach (var f in Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories))
            {
                result.Add(f, File.GetLastWriteTime(f));
            }

            return result;
        }
    }

    [System.Serializable]
    class Line
    {
        public string text;
        public float start;
        public float end;
        public bool chorus;
    }

    [System.Serializable]
    class DebugJSON
    {
        public Line[] lines;
    }

    public static class LyricDataDump
    {
        public static void ToJSON(LyricData data)
        {
            var lines = new System.Collections.Generic.List<Line>();
            foreach (var line in data.Lines)
            {
                lines.Add(new Line
                {
                    text = line.Data,
                    start = line.Start,
                    end = line.End,
                    chorus = line.IsChorus
                });
            }

            // JsonUtility cannot serialize a bare array at the top level, so the lines are wrapped
            // in a DebugJSON object.
            var obj = new DebugJSON { lines = lines.ToArray() };
            Debug.Log(JsonUtility.ToJson(obj));
        }
    }

    public static class DebugUtil
    {
        public static string DumpGameObjects()
        {
            var gameObjects = GameObject.FindObjectsOfType<GameObject>();
            var rootObjects = new List<GameObject>();
            for (int i = 0; i < gameObjects.Length; i++)
            {
                if (gameObjects[i].transform.parent == null)
                {
                    rootObjects.Add(gameObjects[i]);
                }
            }

            var objectTexts = "";
            // Roots are printed last-found first. The flag is false only for the root printed
            // last, which gets the closing └ glyph.
            for (var i = rootObjects.Count - 1; i >= 0; i--)
            {
                objectTexts += DumpTree("", rootObjects[i].transform, i > 0);
            }
            return objectTexts;
        }

        private static string DumpTree(string prefix, Transform t, bool isLast)
        {
            // isLast is true for nodes that have later siblings: they get ├ and pass │ into the
            // children's prefix, while the final sibling gets └ and blank padding. A check mark
            // follows the glyph when activeSelf is true.
            string activeChar = t.gameObject.activeSelf ? (isLast ? "├─✔" : "└─✔") : (isLast ? "├───" : "└───");
            string text = prefix + activeChar + t.gameObject.name + "\n";
            string childPrefix = prefix + (isLast ? "│\u00A0\u00A0 " : " \u00A0\u00A0 ");
            for (int i = 0; i < t.childCount; i++)
            {
                text += DumpTree(childPrefix, t.GetChild(i), i < t.childCount - 1);
            }
            return text;
        }
    }
}
