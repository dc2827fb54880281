using LyricSpeaker.Text;

namespace LyricSpeaker.MotionScript
{
    /// <summary>
    /// A font handed to the motion script by Font() and CompositeFont().
    /// The atlas is set when loading has finished (see the callback), TextMesh() reads it.
    /// </summary>
    public class FontFacade
    {
        public SDFFontSubsetAtlas _atlas;
    }
}
