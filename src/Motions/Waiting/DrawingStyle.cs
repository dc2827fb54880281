namespace LyricSpeaker.Motions.Waiting {
  /// <summary>
  /// How the waiting icosahedron is drawn.
  /// </summary>
  public enum DrawingStyle {
    /// <summary>
    /// Hidden is 0, so an unset DrawingStyle means Hidden.
    /// </summary>
    Hidden = 0,
    Stroke,
    Fill
  }
}
