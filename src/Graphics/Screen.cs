/*
 * Holds a fixed 1920 by 1080 size as static read-only fields.
 */
namespace LyricSpeaker.Graphics 
{
    public class Screen 
    {
        public static readonly int width = 1920;
        public static readonly int height = 1080;
    }
}
