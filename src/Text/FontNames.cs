/*
 * Gives each known font a name that SDFFont.FindFont turns into a file name by appending ".lsf"
 * and searching the configured font directories. Each string is a file base name, so it must match
 * an .lsf file exactly. The first block lists one name per file, and the second block adds alias
 * names that reuse those same strings.
 */
namespace LyricSpeaker.Text
{
  /// <summary>
  /// Load by SDFFontCache.GetFont.
  /// </summary>
  public static class FontNames {
    /// <summary>
    /// Of the 21 names in this block, SDFFontCache.Init preloads 18;
    /// ANTENNA_EXTRA_CONDENSED_MEDIUM, ANTENNA_THIN and ROLE_SANS_DISPLAY_PRO_HEAVY are read only
    /// when SDFFontCache.GetFont first asks for them.
    /// </summary>
    public static readonly string ANTENNA_EXTRA_CONDENSED_MEDIUM      = "antenna-extra-condensed-medium"     ;
    public static readonly string ANTENNA_THIN                        = "antenna-thin"                       ;
    public static readonly string CS_SERIF_BANNER_M                   = "cs-serif-banner-m"                  ;
    public static readonly string MO_CLEARTONE_SG_DEMIBOLD            = "mo-cleartone-sg-demibold"           ;
    public static readonly string MOT_MO_CITRINE_PRO_MEDIUM           = "mot-mo-citrine-pro-medium"          ;
    public static readonly string PIETRO_TEXT_REGULAR                 = "pietro-text-regular"                ;
    public static readonly string PRELUDE_MEDIUM                      = "prelude-medium"                     ;
    public static readonly string ROLE_SANS_DISPLAY_PRO_HEAVY         = "role-sans-display-pro-heavy"        ;
    public static readonly string VIBE_BOLD                           = "vibe-bold"                          ;
    public static readonly string VIBE_COMPRESSED_BOLD                = "vibe-compressed-bold"               ;
    public static readonly string WEARABLESANS_REGULAR                = "wearablesans-regular"               ;
    public static readonly string A_OTF_A1_MINCHO_STD_BOLD            = "a-otf-a1-mincho-std-bold"           ;
    public static readonly string A_OTF_FUTO_GO_B101_PRO_BOLD         = "a-otf-futo-go-b101-pro-bold"        ;
    public static readonly string A_OTF_GOTHIC_BBB_PRO_MEDIUM         = "a-otf-gothic-bbb-pro-medium"        ;
    /// <summary>
    /// This is the default font: CompositeFontOption starts with it, and SDFFontLoader appends it
    /// to the "*" option set of every load.
    /// </summary>
    public static readonly string A_OTF_GOTHIC_MB101_PRO_B            = "a-otf-gothic-mb101-pro-b"           ;
    public static readonly string A_OTF_GOTHIC_MB101_PRO_DB           = "a-otf-gothic-mb101-pro-db"          ;
    public static readonly string A_OTF_MIDASHI_GO_MB1_STD_DEBOLD     = "a-otf-midashi-go-mb1-std-debold"    ;
    public static readonly string A_OTF_MIDASHI_GO_MB31_PRO_MB31      = "a-otf-midashi-go-mb31-pro-mb31"     ;
    public static readonly string A_OTF_REIMIN_PRO_R                  = "a-otf-reimin-pro-r"                 ;
    public static readonly string A_OTF_RYUMIN_PRO_L_KL               = "a-otf-ryumin-pro-l-kl"              ;
    public static readonly string A_OTF_RYUMIN_PRO_R_KL               = "a-otf-ryumin-pro-r-kl"              ;

    /// <summary>
    /// Each alias here holds a string from the block above, so it loads the same file and shares
    /// the cached header under that string. SDFFontCache.Init does not list these names, but they
    /// resolve to files it preloads.
    /// </summary>
    public static readonly string GOTHAM_BOOK                         = "prelude-medium"                     ;
    public static readonly string HOEFLER_TXT_ROMAN                   = "pietro-text-regular"                ;
    public static readonly string KNOCKOUT_51_MIDDLEWEIGHT            = "vibe-bold"                          ;
    public static readonly string TUNGSTEN_SEMIBOLD                   = "vibe-compressed-bold"               ;
    public static readonly string VERLAG_BOLD                         = "mot-mo-citrine-pro-medium"          ;
    public static readonly string WHITNEY_BOOK                        = "wearablesans-regular"               ;
    public static readonly string WHITNEY_SEMIBOLD                    = "mo-cleartone-sg-demibold"           ;
    /// <summary>
    /// WHITNEY_SEMIBOLD and this name share one value, so both load the same file and give the same
    /// glyphs.
    /// </summary>
    public static readonly string WHITNEY_SEMIBOLD_TABULAR_NUMBER     = "mo-cleartone-sg-demibold"           ;
  };
}
