/*
 * Keeps one header-only SDFFont per font name in a static dictionary. Init preloads a fixed list,
 * logging and skipping names that have no .lsf file. GetFont returns the cached header, or reads
 * and caches it on first use; SDFFont.Load clones the result before adding glyphs, so cached
 * entries stay without a body.
 */
using LyricSpeaker.Core;
using log4net;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Text
{
  /// <summary>
  /// Cache of SDFFont headers.
  /// </summary>
  public static class SDFFontCache
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(SDFFontCache));

    private static readonly Dictionary<string, SDFFont> _cache = new Dictionary<string, SDFFont>();

    public static void Init()
    {
      var fonts = new string[] {
        FontNames.A_OTF_A1_MINCHO_STD_BOLD,
        FontNames.A_OTF_FUTO_GO_B101_PRO_BOLD,
        FontNames.A_OTF_GOTHIC_BBB_PRO_MEDIUM,
        FontNames.A_OTF_GOTHIC_MB101_PRO_B,
        FontNames.A_OTF_GOTHIC_MB101_PRO_DB,
        FontNames.A_OTF_MIDASHI_GO_MB1_STD_DEBOLD,
        FontNames.A_OTF_MIDASHI_GO_MB31_PRO_MB31,
        FontNames.A_OTF_REIMIN_PRO_R,
        FontNames.A_OTF_RYUMIN_PRO_L_KL,
        FontNames.A_OTF_RYUMIN_PRO_R_KL,
        FontNames.CS_SERIF_BANNER_M,
        FontNames.MO_CLEARTONE_SG_DEMIBOLD,
        FontNames.MOT_MO_CITRINE_PRO_MEDIUM,
        FontNames.PIETRO_TEXT_REGULAR,
        FontNames.PRELUDE_MEDIUM,
        FontNames.VIBE_BOLD,
        FontNames.VIBE_COMPRESSED_BOLD,
        FontNames.WEARABLESANS_REGULAR,
        };

      foreach (string fontName in fonts) {
        SDFFont font;
        try {
          font = new SDFFont(fontName);
        }
        catch (ArgumentException ex) {
          log.Error("Init", ex);
          continue;
        }
        // Only a missing file is caught. An exception from LoadHeader, such as an unsupported
        // version, ends Init, and Add throws for a name already cached, so a second call to Init
        // fails on the first font it finds.
        font.LoadHeader();
        _cache.Add(fontName, font);
      }
    }

    public static bool HasCache(string fontName)
    {
      return _cache.ContainsKey(fontName);
    }

    /// <summary>
    /// Returns the shared cached instance itself, not a copy.
    /// </summary>
    public static SDFFont GetFont(string fontName)
    {
      SDFFont font;
      if (!_cache.TryGetValue(fontName, out font)) {
        try {
          font = new SDFFont(fontName);
        }
        catch (ArgumentException ex) {
          log.Error("GetFont", ex);
          return null;
        }
        font.LoadHeader();

        if (!_cache.ContainsKey(fontName)) {
          _cache.Add(fontName, font);
        }
      }
      return font;
    }
  }
}
