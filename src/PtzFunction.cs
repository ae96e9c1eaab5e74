namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// The commands a caller asks a protocol to prepare or send.
    /// </summary>
    public enum PtzFunction
    {
        Initialization,
        SelectCamera,
        FreeMove,
        StopAction,
        Iris,
        Focus,
        Preset,
        Menu,
        AUX,
        TestOnline,
        LivePreview
    }

    /// <summary>
    /// Iris sub-functions, passed as the first byte of the extra data.
    /// </summary>
    public enum IrisSubFunction
    {
        Auto,
        Manual,
        Open,
        Close,
        Stop
    }

    /// <summary>
    /// Focus sub-functions, passed as the first byte of the extra data.
    /// </summary>
    public enum FocusSubFunction
    {
        Auto,
        Manual,
        Far,
        Near,
        Stop
    }

    /// <summary>
    /// Preset sub-functions; the preset index follows in the second byte of the extra data.
    /// </summary>
    public enum PresetSubFunction
    {
        Set,
        Go,
        Clear
    }

    /// <summary>
    /// On-screen menu sub-functions, passed as the first byte of the extra data.
    /// </summary>
    public enum MenuSubFunction
    {
        Open,
        Close,
        CursorUp,
        CursorDown,
        CursorLeft,
        CursorRight
    }

    /// <summary>
    /// Auxiliary output sub-functions; the output index follows in the second byte of the extra
    /// data.
    /// </summary>
    public enum AuxSubFunction
    {
        On,
        Off
    }
}
