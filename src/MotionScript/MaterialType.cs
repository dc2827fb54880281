namespace LyricSpeaker.MotionScript {

    /// <summary>
    /// Materials a motion script can give a ShapeMesh (Lua "Materials").
    /// </summary>
    public enum MaterialType {
        /// <summary>
        /// NewShapeMesh in ScriptingBridge picks a shader and colour for each member.
        /// </summary>
        Black,
        White,
        Invert,
        Mask,
        Texture,
        Debug
    }
}
