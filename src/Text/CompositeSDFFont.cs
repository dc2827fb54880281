/*
 * Holds the settings for one font in a composite font: a font name that defaults to
 * A_OTF_GOTHIC_MB101_PRO_B, a character type, scales, a baseline and an ID. SDFFontLoader passes
 * ordered arrays of these to SDFFontSubsetAtlas.
 */
namespace LyricSpeaker.Text
{
  /// <summary>
  /// Load font for the language.
  /// </summary>
  public class CompositeFontOption
  {
    private string _fontPath = FontNames.A_OTF_GOTHIC_MB101_PRO_B;
    private CharType _charType;
    /// <summary>
    /// The scales start at 1, and BaseLine and FontID start at 0, so an option with only FontName
    /// set, as SDFFontLoader builds it, leaves every scale at 1.
    /// </summary>
    private float _baseScale = 1;
    private float _baseLine;
    private float _verticalScale = 1;
    private float _horizontalScale = 1;
    private int _fontId;

    public CharType CharType {
      get { return _charType; }
      set { _charType = value; }
    }
    public string FontName {
      get { return _fontPath; }
      set { _fontPath = value; }
    }
    public float BaseScale {
      get { return _baseScale; }
      set { _baseScale = value; }
    }
    public float BaseLine {
      get { return _baseLine; }
      set { _baseLine = value; }
    }
    public float VerticalScale {
      get { return _verticalScale; }
      set { _verticalScale = value; }
    }
    public float HorizontalScale {
      get { return _horizontalScale; }
      set { _horizontalScale = value; }
    }
    public int FontID {
      get { return _fontId; }
      set { _fontId = value; }
    }
  }
}
