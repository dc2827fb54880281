/*
 * Builds an SDFFontSubsetAtlas for a text without blocking the main thread. Load picks the option
 * set for the text's detected language, creates a temporary GameObject holding this component and
 * wraps its events in a promise. Init builds the atlas on a worker thread. Update, on the main
 * thread, builds the texture once the worker is done, raises OnLoaded or OnFailed and destroys the
 * GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RSG;
using System.Threading;
using LyricSpeaker.Util;

namespace LyricSpeaker.Text
{
  /// <summary>
  /// Non-blocking SDFFont loader with atlas.
  /// </summary>
  public class SDFFontLoader : MonoBehaviour
  {
    private static Dictionary<string, CompositeFontOption[]> DEFAULT_OPTIONS = new Dictionary<string, CompositeFontOption[]> {
      {"*", new CompositeFontOption[] {
        new CompositeFontOption {
          FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B
        }
      }}
    };

    private readonly object _mutex = new object();
    private bool _ready;
    private SDFFontSubsetAtlas _atlas;
    private System.Exception _error;

    /// <summary>
    /// Modifies options in place: defaults are appended after the caller's options for a key, so a
    /// "*" set of [X] becomes [X, A_OTF_GOTHIC_MB101_PRO_B].
    /// </summary>
    private static Dictionary<string, CompositeFontOption[]> MergeDefaults(Dictionary<string, CompositeFontOption[]> options)
    {
      foreach (KeyValuePair<string, CompositeFontOption[]> pair in DEFAULT_OPTIONS) {
        var key = pair.Key;
        var defaults = pair.Value;
        if (!options.ContainsKey(key)) {
          options.Add(key, defaults);
        } else {
          options[key] = options[key].Concat(DEFAULT_OPTIONS[key]).ToArray();
        }
      }
      return options;
    }

    public static IPromise<SDFFontSubsetAtlas> Load(string fontName, string charsUsedInThisMesh)
    {
      return Load(new CompositeFontOption[] { new CompositeFontOption { FontName = fontName } }, charsUsedInThisMesh);
    }

    public static IPromise<SDFFontSubsetAtlas> Load(CompositeFontOption[] options, string charsUsedInThisMesh)
    {
      var opts = new Dictionary<string, CompositeFontOption[]>();
      opts.Add("*", options);
      return Load(opts, charsUsedInThisMesh);
    }

    public static IPromise<SDFFontSubsetAtlas> Load(Dictionary<string, CompositeFontOption[]> options, string charsUsedInThisMesh)
    {
      MergeDefaults(options);
      var promise = new Promise<SDFFontSubsetAtlas>();
      var atlasObj = new GameObject("SDFFontLoader");
      var loader = atlasObj.AddComponent<SDFFontLoader>();
      var lang = LanguageDetector.Detect(charsUsedInThisMesh);
      // Only the "*" key receives the default font, so a language-specific set is used as given.
      // The "*" key always exists after MergeDefaults.
      loader.Init(options.ContainsKey(lang) ? options[lang] : options["*"], charsUsedInThisMesh);
      // The events are raised only from Update and not from the worker thread, so subscribing
      // after Init still catches them.
      loader.OnLoaded += (atlas) => {
        promise.Resolve(atlas);
      };
      loader.OnFailed += (ex) => {
        promise.Reject(ex);
      };
      return promise;
    }

    public event System.Action<SDFFontSubsetAtlas> OnLoaded;
    public event System.Action<System.Exception> OnFailed;

    public void Init(CompositeFontOption[] options, string text)
    {
      _ready = false;
      _error = null;

      var thread = new Thread(() => {
        try {
          _atlas = new SDFFontSubsetAtlas(options, text + SDFFont.LAST_RESORT_CHAR);
        }
        catch(System.Exception ex) {
          _error = ex;
          return;
        }
        // _ready is set under the same lock that Update reads it with, and only after _atlas is
        // assigned.
        lock(_mutex) {
          _ready = true;
        }
      });

      thread.Start();
    }

    void Update()
    {
      lock (_mutex) {
        if (_ready) {
          _atlas.BuildTexture();
          OnLoaded.Invoke(_atlas);
          _atlas = null;
          GameObject.Destroy(gameObject);
        } else if (_error != null) {
          _atlas = null;
          GameObject.Destroy(gameObject);
          if (OnFailed != null) {
            OnFailed.Invoke(_error);
          }
          // The exception is rethrown after the promise is rejected, so it also surfaces from
          // Update.
          throw _error;
        }
      }
    }
  }
}
