using System;
using System.Collections;
using UnityEngine;
using log4net;

namespace LyricSpeaker.Net
{
    /// <summary>
    /// Updates this app (LS-Unity) on the first connection.
    /// The rekordbox build is updated with rekordbox and knows no update server: a check finds no update.
    /// </summary>
    public class AppUpdater : MonoBehaviour
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AppUpdater));

        public event Action OnStart;
        public event Action<long, long> OnProgress;
        public event Action<bool> OnComplete;   // needs reboot?
        public event Action<string> OnError;

        /// <summary>
        /// The updater owns its GameObject; Cleanup destroys it.
        /// </summary>
        public static AppUpdater Init()
        {
            var go = new GameObject("AppUpdater");
            return go.AddComponent<AppUpdater>();
        }

        public void CheckUpdate(string deviceId)
        {
            log.InfoFormat("Check update: device={0}", deviceId);
            StartCoroutine(DoCheckUpdate());
        }

        /// <summary>
        /// OnComplete(false) means no reboot is needed. OnStart, OnProgress and OnError are never
        /// raised here.
        /// </summary>
        private IEnumerator DoCheckUpdate()
        {
            // Answers a frame later, as a request to a server would.
            yield return null;

            log.Info("No update available");
            if (OnComplete != null) { OnComplete(false); }
        }

        /// <summary>
        /// Stopping the coroutine first means a pending check can no longer call OnComplete after
        /// cleanup.
        /// </summary>
        public void Cleanup()
        {
            StopAllCoroutines();
            OnStart = null;
            OnProgress = null;
            OnComplete = null;
            OnError = null;
            Destroy(gameObject);
        }
    }
}
