namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// Describe the mode how and AbsoluteMove command execute. 
    /// </summary>
    public enum AbsoluteMoveMode
    {
        /// <summary>
        /// This command is not supported. 
        /// </summary>
        NotSupported = 0,
        /// <summary>
        /// Pan, tilt and zoom actions move independently. 
        /// </summary>
        PanTiltZoom = 1,
        /// <summary>
        /// Zoom action is executed after pan and tilt. 
        /// </summary>
        PanTiltAndZoom = 2,
        /// <summary>
        /// Pan action is executed after tilt and zoom.
        /// </summary>
        PanAndTiltAndZoom = 3
    }
}
