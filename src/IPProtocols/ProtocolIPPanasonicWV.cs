/*
 * Drives a Panasonic WV camera by returning camctrl CGI request paths; where two requests are
 * needed they are joined with '|'. Initialize and TestOnline both read the get_capability text,
 * which also records whether presets are supported. The Preset capability is therefore only
 * accurate after one of them has run. Pan, tilt, zoom, focus and iris are sent as small signed
 * speed steps, where the sign gives the direction.
 */
using System;
using System.ComponentModel;

namespace ALDEREL.PTZ.Core.IPProtocols
{
    [DisplayName("Panasonic-WV")]
    [Browsable(true)]
    public class ProtocolIPPanasonicWV : ProtocolIPBase
    {
        /// <summary>
        /// Set from the get_capability response. It stays false until that response is read, or
        /// when the key is absent.
        /// </summary>
        private bool _hasPreset = false;

        private const string CgiPrefix = "cgi-bin";

        private const string CamCtrl = "camctrl";
        /// <summary>
        /// Top of the pan and tilt speed scales; FreeMove maps source speeds onto 0..MaxPan and
        /// 0..MaxTilt.
        /// </summary>
        private const int MaxPan = 5;
        private const int MaxTilt = 4;

        #region Capabilities
        /// <summary>
        /// Rewrites Focus, AutoFocus, Iris and Preset on each read, so Preset always follows
        /// _hasPreset.
        /// </summary>
        public override System.Collections.Generic.Dictionary<PtzCapability, bool> Capabilities
        {
            get
            {
                base.Capabilities[PtzCapability.Focus] = true;
                base.Capabilities[PtzCapability.AutoFocus] = true;
                base.Capabilities[PtzCapability.Iris] = false;
                base.Capabilities[PtzCapability.Preset] = _hasPreset;
                return capabilities;
            }
            set { capabilities = value; }
        }
        #endregion 

        #region Ctor
        public ProtocolIPPanasonicWV()
            :base()
        {
        }
        #endregion

        #region Online
        /// <summary>
        /// Online when get_capability returns non-empty text. Any exception, including one from a
        /// malformed preset line, means offline.
        /// </summary>
        internal override bool TestOnline()
        {
            bool status = false;

            try
            {
                var result = TestCommand();
                status = result.Length > 0;
            }
            catch (Exception)
            {
            }

            return status;
        }
        #endregion

        #region Initialize
        private string TestCommand()
        {
            string url = CgiPrefix + "/get_capability";
            string result = HttpHelper.SendGet(RequestPrefix + url, _auth, _user, _pwd);
            // Scans the response line by line for the preset-support key. Example:
            // 'video_server.cam_ctrl.preset.supported=Yes' sets _hasPreset to true, because the
            // value is trimmed and lower-cased. A matching line with no '=' throws
            // IndexOutOfRangeException, and if the key appears twice the last line wins.
            string[] lines = result.Split("\n".ToCharArray());
            foreach (string itm in lines)
            {
                string item = itm.Trim();
                if (item.StartsWith("video_server.cam_ctrl.preset.supported"))
                {
                    string[] values = item.Split("=".ToCharArray());
                    _hasPreset = values[1].Trim().ToLower() == "yes";
                }
            }
            return result;
        }

        protected override string Initialize()
        {
            TestCommand();
            return string.Empty;
        }
        #endregion

        #region FreeMove
        protected override string FreeMove(byte[] coordinates)
        {
            var item = new FreeMoveItem(coordinates);
            int directionPan = 1;
            int directionTilt = 1;
            int panSpeed = 0;
            int tiltSpeed = 0;
            int zoomSpeed = 0;
            // A zero speed stays 0 without being scaled.
            if (item.PanSpeed > 0) panSpeed = ScaleRange(item.PanSpeed, 0, MaxSourceValue, 0, MaxPan); else panSpeed = 0;
            if (item.TiltSpeed > 0) tiltSpeed = ScaleRange(item.TiltSpeed, 0, MaxSourceValue, 0, MaxTilt); else tiltSpeed = 0;

            // Single-axis directions zero the other axis. North and West flip the sign, so up is
            // negative tilt and left is negative pan.
            switch (item.PanTiltWay)
            {
                case Direction.East:
                    tiltSpeed = 0;
                    break;
                case Direction.West:
                    tiltSpeed = 0;
                    directionPan = -1;
                    break;
                case Direction.North:
                    panSpeed = 0;
                    directionTilt = -1;
                    break;
                case Direction.South:
                    panSpeed = 0;
                    break;
                case Direction.NorthEast:
                    directionTilt = -1;
                    break;
                case Direction.NorthWest:
                    directionTilt = -1;
                    directionPan = -1;
                    break;
                case Direction.SouthEast:
                    break;
                case Direction.SouthWest:
                    directionPan = -1;
                    break;
            }

            // Zoom always uses a fixed step of 3 in either direction; the requested zoom speed is
            // not used.
            switch (item.ZoomWay)
            {
                case Direction.ZoomIn:
                    zoomSpeed = 3;
                    break;
                case Direction.ZoomOut:
                    zoomSpeed = -3;
                    break;
            }

            // With no zoom direction, zoom=0 stops the zoom, as in StopAction.
            string zoomData = string.Format("{0}/{1}?zoom={2}", CgiPrefix, CamCtrl, zoomSpeed);
            // Example: West with a scaled pan speed of 3 and no zoom gives
            // 'cgi-bin/camctrl?pan=-3&tilt=0|cgi-bin/camctrl?zoom=0'. The pan/tilt request always
            // comes first.
            string ptData = string.Format("{0}/{1}?pan={2}&tilt={3}", CgiPrefix, CamCtrl, directionPan * panSpeed, directionTilt * tiltSpeed);

            return string.Join("|", new string[] { ptData, zoomData });

        }
        #endregion

        #region StopAction
        /// <summary>
        /// Stops both parts with zero values, in the same two-request form that FreeMove uses.
        /// </summary>
        protected override string StopAction()
        {
            int stopPan = 0;
            int stopTilt = 0;
            int stopZoom = 0;
            string stopPt = string.Format("{0}/{1}?pan={2}&tilt={3}", CgiPrefix, CamCtrl, stopPan, stopTilt);
            string stopZoom2 = string.Format("{0}/{1}?zoom={2}", CgiPrefix, CamCtrl, stopZoom);
            return string.Join("|", new string[] { stopPt, stopZoom2 });
        }
        #endregion

        #region Iris
        /// <summary>
        /// Open and Close send iris steps of +2 and -2; Auto, Manual and Stop all send iris=0.
        /// </summary>
        protected override string Iris(IrisSubFunction subFunc)
        {
            int data = 0;
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                    break;
                case IrisSubFunction.Manual:
                    break;
                case IrisSubFunction.Open:
                    data = 2;
                    break;
                case IrisSubFunction.Close:
                    data = -2;
                    break;
                case IrisSubFunction.Stop:
                    break;
            }
            return string.Format("{0}/{1}?iris={2}", CgiPrefix, CamCtrl, data);
        }
        #endregion

        #region Focus
        /// <summary>
        /// Auto sends af=on and Manual returns an empty string. Here Far is +3 and Near is -3, and
        /// Stop sends focus=0.
        /// </summary>
        protected override string Focus(FocusSubFunction subFunc)
        {
            int data = 0;
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                    return CgiPrefix + "/" + CamCtrl + "?af=on";
                case FocusSubFunction.Manual:
                    return string.Empty;
                case FocusSubFunction.Far:
                    data = 3;
                    break;
                case FocusSubFunction.Near:
                    data = -3;
                    break;
                case FocusSubFunction.Stop:
                    break;
            }
            return string.Format("{0}/{1}?focus={2}", CgiPrefix, CamCtrl, data);
        }
        #endregion

        #region Preset
        /// <summary>
        /// The index is sent unchanged. Go uses camctrl, while Set and Clear use the camposiset CGI
        /// with presetset and presetdel; any other sub-function gives an empty string.
        /// </summary>
        protected override string Preset(PresetSubFunction subFunc, byte index, string name = null)
        {
            switch (subFunc)
            {
                case PresetSubFunction.Go:
                    return string.Format("{0}/{1}?preset={2}", CgiPrefix, CamCtrl, index);
                case PresetSubFunction.Set:
                    return string.Format("{0}/camposiset?presetset={1}", CgiPrefix, index);
                case PresetSubFunction.Clear:
                    return string.Format("{0}/camposiset?presetdel={1}", CgiPrefix, index);
                default:
                    return string.Empty;
            }
        }
        #endregion

        #region ValidateResponse
        protected override void ValidateResponse(string resp)
        {
        }
        #endregion
    }
}
