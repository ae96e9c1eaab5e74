namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// Keys of a protocol's capability table.
    /// </summary>
    public enum PtzCapability
    {
        Focus,
        AutoFocus,
        Iris,
        AutoIris,
        IrisAbsolute,
        Preset,
        ClearPreset,
        InDevicePreset,
        MenuOpeartion,
        Aux,
        AutoPan,
        VariableSpeedZoom,
        Properties
    }
}
