/*
 * Concrete RaiseLine motion that inherits all behaviour from BaseMotion unchanged.
 */
namespace LyricSpeaker.Motions.RaiseLine
{
    public class Motion : BaseMotion
    {
    }
}
