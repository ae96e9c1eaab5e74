/*
 * Drives a Sony SRG camera through its command CGIs, returning one request path per action.
 * Initialize reads the camera's pan/tilt maximum velocity, which Preset later uses as the recall
 * speed; until then a default of 100 applies. Pan, tilt and zoom are combined into one
 * ContinuousPanTiltZoom request, whose signed values give both direction and speed.
 */
using System;
using System.ComponentModel;

namespace ALDEREL.PTZ.Core.IPProtocols
{
    [DisplayName("Sony-SRG")]
    [Browsable(false)]
    public class ProtocolIPSonySRG : ProtocolIPBase
    {
        /// <summary>
        /// Recall speed used by Preset Go; Initialize replaces it with PanTiltMaxVelocity.
        /// </summary>
        private int _maxPtSpeed = 100;

        #region Ctor
        public ProtocolIPSonySRG()
        {
            Capabilities[PtzCapability.Focus] = true;
            Capabilities[PtzCapability.AutoFocus] = true;
            Capabilities[PtzCapability.Iris] = false;
            Capabilities[PtzCapability.AutoIris] = false;
            Capabilities[PtzCapability.Preset] = true;
        }
        #endregion

        #region Online
        /// <summary>
        /// Online when the camera inquiry request succeeds; any exception means offline.
        /// </summary>
        internal override bool TestOnline()
        {
            bool status = false;

            try
            {
                SendCgi("command/inquiry.cgi?inq=camera");
                status = true;
            }
            catch (Exception)
            {
            }
            return status;
        }
        #endregion

        #region Initialize
        protected override string Initialize()
        {
            // Splits the ptzf inquiry on '&' and then on '='; for the sample below, _maxPtSpeed
            // becomes 19. Other keys are ignored. A non-numeric value makes int.Parse throw, and
            // that exception propagates out of Initialize.
            string resp = SendCgi("command/inquiry.cgi?inq=ptzf");
            if (resp.Length > 0)
            {
                //ZoomPosition=18765&FocusPosition=48&PanTiltMaxVelocity=19&PanPosition=8&TiltPosition=-312
                string[] values = resp.Trim().Split("&".ToCharArray());
                foreach (string str in values)
                {
                    string[] itmValue = str.Split("=".ToCharArray());
                    if (itmValue.Length == 2 && itmValue[0] == "PanTiltMaxVelocity")
                        _maxPtSpeed = int.Parse(itmValue[1]);
                }
            }
            return null;
        }
        #endregion

        #region FreeMove
        protected override string FreeMove(byte[] coordinates)
        {
            var item = new FreeMoveItem(coordinates);
            int pan = 0;
            int tilt = 0;
            int zoom = 0;
            int directionPan = 0;
            int directionTilt = 0;
            int directionZoom = 0;
            // East and South are positive, West and North negative. Invalid or unlisted directions
            // leave both signs at 0, so pan and tilt are sent as 0.
            switch (item.PanTiltWay)
            {
                case Direction.East:
                    directionPan = 1;
                    directionTilt = 0;
                    break;
                case Direction.West:
                    directionPan = -1;
                    directionTilt = 0;
                    break;
                case Direction.North:
                    directionPan = 0;
                    directionTilt = -1;
                    break;
                case Direction.South:
                    directionPan = 0;
                    directionTilt = 1;
                    break;
                case Direction.NorthEast:
                    directionPan = 1;
                    directionTilt = -1;
                    break;
                case Direction.NorthWest:
                    directionPan = -1;
                    directionTilt = -1;
                    break;
                case Direction.SouthEast:
                    directionPan = 1;
                    directionTilt = 1;
                    break;
                case Direction.SouthWest:
                    directionPan = -1;
                    directionTilt = 1;
                    break;
            }
            // Pan and tilt scale from 0..MaxSourceValue onto 0..100, whereas zoom below scales
            // from a 0..0xFF source range.
            pan = directionPan * ScaleRange(item.PanSpeed, 0x00, MaxSourceValue, 0, 100);
            tilt = directionTilt * ScaleRange(item.TiltSpeed, 0x00, MaxSourceValue, 0, 100);
            switch (item.ZoomWay)
            {
                case Direction.ZoomIn:
                    directionZoom = 1;
                    break;
                case Direction.ZoomOut:
                    directionZoom = -1;
                    break;
            }
            zoom = directionZoom * ScaleRange(item.ZoomSpeed, 0x00, 0xFF, 0x00, 100);

            // Example: West with a scaled pan speed of 50, plus zoom in scaled to 20, gives
            // 'command/ptzf.cgi?ContinuousPanTiltZoom=-50,0,20,1'.
            return string.Format("command/ptzf.cgi?ContinuousPanTiltZoom={0},{1},{2},1", pan, tilt, zoom);
        }
        #endregion

        #region StopAction
        /// <summary>
        /// Stops everything by sending zero for all three speeds.
        /// </summary>
        protected override string StopAction()
        {
            return string.Format("command/ptzf.cgi?ContinuousPanTiltZoom={0},{1},{2},1", 0, 0, 0);
        }
        #endregion

        #region Iris
        protected override string Iris(IrisSubFunction subFunc)
        {
            // Iris is not supported, and this always throws.
            throw new UnsupportedException("Not implemented");
        }
        #endregion

        #region Focus
        protected override string Focus(FocusSubFunction subFunc)
        {
            // Step size for relative focus: Far sends -4096, Near sends +4096 and Stop sends 0.
            int relativeFocus = 4096;
            string url = string.Empty;
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                    url = "command/camera.cgi?FocusMode=auto";
                    break;
                case FocusSubFunction.Manual:
                    url = "command/camera.cgi?FocusMode=manual";
                    break;
                case FocusSubFunction.Far:
                    url = string.Format("command/ptzf.cgi?RelativeFocus={0}", -relativeFocus);
                    break;
                case FocusSubFunction.Near:
                    url = string.Format("command/ptzf.cgi?RelativeFocus={0}", relativeFocus);
                    break;
                case FocusSubFunction.Stop:
                    url = string.Format("command/ptzf.cgi?RelativeFocus={0}", 0);
                    break;
            }
            return url;
        }
        #endregion

        #region Preset
        protected override string Preset(PresetSubFunction subFunc, byte index, string name = null)
        {
            // The index is sent unchanged. Set names the preset with a zero-padded three-digit
            // number, so index 7 gives 'PresetSet=7,Preset007,off'. Go with the default speed
            // gives 'PresetCall=7,100'. Any other sub-function leaves the URL ending at '?'.
            string url = "command/presetposition.cgi?";
            int speed = _maxPtSpeed;
            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    //PresetSet={preset number},{Title},{thumbnail flag}
                    url += string.Format("PresetSet={0},{1},off", index, string.Format("Preset{0:000}", index));
                    break;
                case PresetSubFunction.Go:
                    //PresetCall={preset number},{speed ratio}
                    url += string.Format("PresetCall={0},{1}", index, speed);
                    break;
                case PresetSubFunction.Clear:
                    url += string.Format("PresetClear={0}", index);
                    break;
            }
            return url;
        }
        #endregion

        #region ValidateResponse
        protected override void ValidateResponse(string resp)
        {
        }
        #endregion
    }
}
