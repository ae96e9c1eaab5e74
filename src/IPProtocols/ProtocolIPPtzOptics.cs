/*
 * Drives a PTZOptics camera through its ptzctrl CGI, returning request paths built from word
 * commands such as 'left' or 'zoomin' plus speed arguments. FreeMove and StopAction return a
 * pan/tilt request and a zoom request joined with '|'. Online testing and Initialize only fetch
 * the device configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ALDEREL.PTZ.Core.IPProtocols
{
    [DisplayName("PTZOptics")]
    [Browsable(true)]
    public class ProtocolIPPtzOptics : ProtocolIPBase
    {
        private const string PtzCgi = "cgi-bin/ptzctrl.cgi/";

        /// <summary>
        /// Output ranges passed to ScaleRange: pan 1 to 24, tilt 1 to 20, zoom 1 to 7.
        /// </summary>
        private const int PanMin = 0x01;
        private const int PanMax = 0x18;
        private const int TiltMin = 0x01;
        private const int TiltMax = 0x14;
        private const int ZoomMin = 0x1;
        private const int ZoomMax = 0x7;

        #region Capabilities
        /// <summary>
        /// Fixed capabilities: focus and presets are on, while autofocus, iris and auto iris are
        /// off.
        /// </summary>
        public ProtocolIPPtzOptics()
        {
            Capabilities[PtzCapability.Focus] = true;
            Capabilities[PtzCapability.AutoFocus] = false;
            Capabilities[PtzCapability.Iris] = false;
            Capabilities[PtzCapability.AutoIris] = false;
            Capabilities[PtzCapability.Preset] = true;
        }
        #endregion

        #region Online
        /// <summary>
        /// Online when get_device_conf can be fetched; any exception means offline.
        /// </summary>
        internal override bool TestOnline()
        {
            bool status = false;

            try
            {
                Info();
                status = true;
            }
            catch (Exception)
            {
            }
            return status;
        }
        #endregion

        public override string Prefix
        {
            get { return "cgi-bin/"; }
        }

        #region Initialize
        protected override string Initialize()
        {
            Info();
            return null;
        }

        /// <summary>
        /// The response is discarded; only whether the request succeeds matters.
        /// </summary>
        private void Info()
        {
            string url = "cgi-bin/param.cgi?get_device_conf";
            HttpHelper.SendGet(RequestPrefix + url, _auth, _user, _pwd);
        }
        #endregion

        #region FreeMove
        protected override string FreeMove(byte[] coordinates)
        {
            var item = new FreeMoveItem(coordinates);
            // Stays 'ptzstop' for Invalid or any unlisted direction.
            string panTilt = "ptzstop";

            switch (item.PanTiltWay)
            {
                case Direction.East:
                    panTilt = "right";
                    break;
                case Direction.West:
                    panTilt = "left";
                    break;
                case Direction.North:
                    panTilt = "up";
                    break;
                case Direction.South:
                    panTilt = "down";
                    break;
                case Direction.NorthEast:
                    panTilt = "rightup";
                    break;
                case Direction.NorthWest:
                    panTilt = "leftup";
                    break;
                case Direction.SouthEast:
                    panTilt = "rightdown";
                    break;
                case Direction.SouthWest:
                    panTilt = "leftdown";
                    break;
            }
            // Speeds are scaled even when an axis is stopped, but then they are not sent.
            int panSpeed = ScaleRange(item.PanSpeed, 0x00, MaxSourceValue, PanMin, PanMax);
            int tiltSpeed = ScaleRange(item.TiltSpeed, 0x00, MaxSourceValue, TiltMin, TiltMax);

            string zoom = "zoomstop";
            switch (item.ZoomWay)
            {
                case Direction.ZoomIn:
                    zoom = "zoomin";
                    break;
                case Direction.ZoomOut:
                    zoom = "zoomout";
                    break;
            }
            int zoomSpeed = ScaleRange(item.ZoomSpeed, 0x00, MaxSourceValue, ZoomMin, ZoomMax);
            List<string> list = new List<string>();
            // A moving axis sends its word with its speeds, and a stopped one sends only the stop
            // word. Example: East with scaled pan 5, tilt 3 and no zoom gives
            // 'cgi-bin/ptzctrl.cgi/?ptzcmd&right&5&3|cgi-bin/ptzctrl.cgi/?ptzcmd&zoomstop'; the
            // slash before '?' comes from PtzCgi.
            if (panTilt != "ptzstop")
                list.Add(string.Format("{0}?ptzcmd&{1}&{2}&{3}", PtzCgi, panTilt, panSpeed, tiltSpeed));
            else
                list.Add(PtzCgi + "?ptzcmd&" + panTilt);
            // The zoom request carries only the zoom speed, and zoomstop carries none.
            if (zoom != "zoomstop")
                list.Add(string.Format("{0}?ptzcmd&{1}&{2}", PtzCgi, zoom, zoomSpeed));
            else
                list.Add(PtzCgi + "?ptzcmd&" + zoom);
            return string.Join("|", list);
        }
        #endregion

        #region StopAction
        protected override string StopAction()
        {
            // Same two stop requests that FreeMove sends when neither axis moves.
            return string.Join("|", new string[] { PtzCgi + "?ptzcmd&ptzstop", PtzCgi + "?ptzcmd&zoomstop" });
        }
        #endregion

        #region Focus
        /// <summary>
        /// Auto and Manual produce an empty string. Far maps to focusout and Near to focusin, and
        /// every focus command uses a fixed speed argument of 4.
        /// </summary>
        protected override string Focus(FocusSubFunction subFunc)
        {
            string command = string.Empty;
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                    break;
                case FocusSubFunction.Manual:
                    break;
                case FocusSubFunction.Far:
                    command = "focusout";
                    break;
                case FocusSubFunction.Near:
                    command = "focusin";
                    break;
                case FocusSubFunction.Stop:
                    command = "focusstop";
                    break;
            }
            if (!string.IsNullOrEmpty(command))
                return PtzCgi + "?ptzcmd&" + command + "&4";
            else
                return string.Empty;
        }
        #endregion

        #region Preset
        /// <summary>
        /// The index is passed unchanged to poscall or posset, and Clear returns an empty string.
        /// </summary>
        protected override string Preset(PresetSubFunction subFunc, byte index, string name = null)
        {
            string data = string.Empty;
            switch (subFunc)
            {
                case PresetSubFunction.Go:
                    data = string.Format("{0}?ptzcmd&poscall&{1}", PtzCgi, index);
                    break;
                case PresetSubFunction.Set:
                    data = string.Format("{0}?ptzcmd&posset&{1}", PtzCgi, index);
                    break;
                case PresetSubFunction.Clear:
                    //No command to clear a given preset was found; posclear clears the current preset's setting.
                    break;
            }
            return data;
        }
        #endregion

        #region ValidateResponse
        protected override void ValidateResponse(string resp)
        {
        }
        #endregion
    }
}
