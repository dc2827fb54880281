namespace LyricSpeaker.Motions.Wind
{
	/// <summary>
	/// Motion of a lyric line in Wind.
	/// A is the waiting background (WindMotionA); B to E are line motions (WindMotionB ... WindMotionE).
	/// A comes first so that E is not the default.
	/// </summary>
	public enum WindMotionType
	{
		/// <summary>
		/// Reordering changes the int values and which motion is the default.
		/// </summary>
		A,
		B,
		C,
		D,
		E
	}
}
