/*
 * Builds ASCII control commands for a camera protocol and hands them to the base class through the
 * shared data and length fields. Each override composes a body framed by '#' and a carriage
 * return, and PackCmd copies its bytes into data. FreeMove records in _ptStopCmd the stop frame
 * that matches the pan/tilt form it used, and StopAction sends that frame again along with zoom
 * and focus stops. Iris open and close move to an absolute position derived from _irisPos.
 * CacheIrisPosition fills _irisPos by querying the device, so it should run before open or close.
 * Settings are edited in a dialog and kept as a serialized string.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using NLog;
using Alderel.Share;
using ALDEREL.PTZ.Core.Output;

using ALDEREL.PTZ.Core.Forms;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("Panasonic AW")]
    internal class ProtocolPanasonicAW:ProtocolBase
    {
        /// <summary>
        /// Device settings read by Iris (IrisStep) and FreeMove (PTMode); replaced by SetProperties
        /// or by an OK from the settings dialog.
        /// </summary>
        private PropertyPanasonicAW _properties = new PropertyPanasonicAW();

        //References of Iris values:
        //F1.8    #IRIAXI555     5DC
        //F2.0    #IRIAXI4FB        4E7
        //F2.2    #IRIAXI4A1        4EA
        //F2.4    #IRIAXI454         4EF
        //F2.6    #IRIAXI411         4F2

        int _irisPos = 0;
        /// <summary>
        /// Every command is '#' + body + carriage return, and several such frames can be packed
        /// back to back into one buffer.
        /// </summary>
        private const char STX = '#';
        private const char ETX = '\r';
        /// <summary>
        /// Preset ignores any index above this and leaves the previously packed command in place.
        /// </summary>
        private const int MaxPreset = 49;
        /// <summary>
        /// Stop frame matching the pan/tilt form last sent by FreeMove; it stays empty until then,
        /// so an earlier StopAction only stops zoom and focus.
        /// </summary>
        private string _ptStopCmd = string.Empty;

        /// <summary>
        /// PackCmd copies into this 32-byte buffer without resizing, so every packed command must
        /// fit in 32 bytes.
        /// </summary>
        public ProtocolPanasonicAW() 
        {
            length = 0;
            data = new byte[32];
            capabilities[PtzCapability.AutoFocus] = true;
            capabilities[PtzCapability.AutoIris] = true;
            capabilities[PtzCapability.Properties] = true;
            capabilities[PtzCapability.IrisAbsolute] = true;            
        }

        /// <summary>
        /// Shows the settings dialog on the current properties and returns them serialized; on any
        /// result other than OK the unchanged settings are returned.
        /// </summary>
        public override string ShowProperties()
        {
            frmPanasonicAW frm = new frmPanasonicAW();
            frm.Properties = _properties;
            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _properties = frm.Properties;
            }
            return SerializationHelper<PropertyPanasonicAW>.SaveToString(_properties);
        }

        /// <summary>
        /// If the string does not deserialize to an object, default settings are used, so this call
        /// does not leave _properties null.
        /// </summary>
        public override void SetProperties(string properties)
        {
            base.SetProperties(properties);
            _properties = SerializationHelper<PropertyPanasonicAW>.LoadFromString(properties);
            if (_properties == null)
            {
                _properties = new PropertyPanasonicAW();
            }
        }

        protected override void Focus(FocusSubFunction subFunc)
        {
            /*
            #F25  near,
            #F50  stop,  
            #F75  far,
            #D11  AF on/off,  
            #D10  Manual,  
             */


            string focusCmd = string.Empty;
            // Auto and manual select the focus mode; far, near and stop are speed commands where
            // 75 and 25 lie either side of the stop value 50.
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                    focusCmd = "D11";
                    break;
                case FocusSubFunction.Manual:
                    focusCmd = "D10";
                    break;
                case FocusSubFunction.Far:
                    focusCmd += "F75";
                    break;
                case FocusSubFunction.Near:
                    focusCmd += "F25";
                    break;
                case FocusSubFunction.Stop:
                    focusCmd += "F50";
                    break;
                default:
                    break;
            }

            PackCmd(STX+focusCmd+ETX);
            
        }

        /// <summary>
        /// Asks the camera for its iris position with "#GI" and caches it in _irisPos. All three
        /// attempts run even after a success. The result is true if any reply parsed, and _irisPos
        /// keeps the last parsed value. Example: a reply containing "gi4FB" sets _irisPos to 0x4FB
        /// (1275). A read timeout from ReadResponse, or non-hex characters after "gi", propagates
        /// as an exception.
        /// </summary>
        public override bool CacheIrisPosition(AsyncOutputterBase output)
        {
            bool result = false;
            int retryCount = 3;
            string irisCmd = "GI";
            while (retryCount > 0)
            {
                PackCmd(STX+irisCmd+ETX);
                output.Write(data, 0, length);
                // Gives the device a short head start before ReadResponse begins polling.
                System.Threading.Thread.Sleep(20);
                byte[] response = ReadResponse(output);
                string str = Encoding.ASCII.GetString(response);
                _logger.Debug("Response: " + str);
                // The position is taken as the three characters after "gi", read as hexadecimal.
                int pos = str.IndexOf("gi");
                if (pos >= 0)
                {
                    string currentIrisValue = str.Substring(pos + 2);
                    if (currentIrisValue.Length >= 3)
                    {
                        _irisPos = Convert.ToInt32(currentIrisValue.Substring(0, 3), 16);
                        _logger.Debug(string.Format("Iris position is {0:X03}", _irisPos));
                        result = true;
                    }
                }

                retryCount--;
            }

            return result;
        }

        /// <summary>
        /// Polls the outputter about every 20 ms and returns as soon as a read yields bytes,
        /// holding only what that read returned (up to 256 bytes); after 3 seconds with nothing it
        /// throws.
        /// </summary>
        private byte[] ReadResponse(AsyncOutputterBase output)
        {
            int timeout = 3;
            DateTime start = DateTime.Now;
            int dataOffset = 0;
            byte[] buffer = new byte[256];
            byte[] response = null;
            while (true)
            {
                if ((DateTime.Now - start).TotalSeconds >= timeout)
                    throw new Exception("Reading command response timeout. ");
                Thread.Sleep(10);
                int count = output.Read(buffer, dataOffset, buffer.Length - dataOffset);
                dataOffset += count;
                if (count > 0)
                {
                    response = new byte[dataOffset];
                    Array.Copy(buffer, 0, response, 0, response.Length);
                    break;
                }
                Thread.Sleep(10);
            }

            return response;
        }

        protected override void Iris(IrisSubFunction subFunc)
        {
            //Panasonic AW iris command details
            //#IRIAXI122  //step of iris is 0x122 (do not use)
            //#IRIAXT122  //time of move is 0x122
            //#IRIAXS122  //iris pulse speed is 0x122
            //#IRIAXI1FF  //move iris to value 1FF absolute position

            //In order to make the operation meaningful, Open / Close subfunction will change the iris ABSOLUTE position

            int step = 2730* _properties.IrisStep / 100;

            // step is the configured IrisStep as a percentage of 2730: IrisStep 10 gives 273
            // (0x111), so Open from 0x555 targets 0x666.
            string irisCmd = string.Empty;
            // Open and close are computed from the position last stored by CacheIrisPosition.
            int currentIrisValue = _irisPos;

            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                    irisCmd = "D31";
                    break;
                case IrisSubFunction.Manual:
                    irisCmd = "D30";
                    break;
                case IrisSubFunction.Open:
                    // Open is capped at 0xFFF and close is floored at 0x555, the range used here
                    // for absolute iris positions.
                    irisCmd += string.Format("AXI{0:X03}", Math.Min(0xFFF, currentIrisValue + step));
                    break;
                case IrisSubFunction.Close:
                    irisCmd += string.Format("AXI{0:X03}", Math.Max(0x555, currentIrisValue - step));
                    break;
                default:
                    break;
            }

            // Stop and unlisted subfunctions build no body, so length is set to 0 and the buffer
            // carries no command.
            if (!string.IsNullOrEmpty(irisCmd))
                PackCmd(STX + irisCmd + ETX);
            else
                length = 0;
        }

        /// <summary>
        /// Turns a move request into pan/tilt and zoom speed commands, where 50 means stop, 51 to
        /// 99 is one direction and 49 down to 1 is the other.
        /// </summary>
        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem move = new FreeMoveItem(coordinates);
            string moveCmd = string.Empty;

            int panspeed = 50;
            int tiltspeed = 50;
            int zoomspeed = 50;

            if (move.PanTiltWay != Direction.Invalid)
            {
                //#PTSBBRR
                //BB: Pan speed, tilt speed. A value from 01 to 49 to left tilt down, 51 to 99 to right tilt up, 50 to stop.
                //RR: Zoom speed. A value from 01 to 49 to zoom out, 51 to 99 to zoom in, 50 to stop.
                panspeed = move.PanSpeed*48/63;
                // Scaling by 48/63 maps incoming speeds 0..63 onto 0..48; for example, 63 becomes
                // 48 and 32 becomes 24.
                tiltspeed = move.TiltSpeed*48/63;
                // The scaled speed is offset away from 50: East at speed 63 gives 51+48 = 99, West
                // gives 49-48 = 1, and speed 0 gives 51 or 49, the slowest motion.
                switch (move.PanTiltWay)
                {
                    case Direction.East:
                        panspeed = 51 + panspeed;
                        tiltspeed = 50;                        
                        break;
                    case Direction.South :
                        panspeed = 50;
                        tiltspeed = 49 - tiltspeed;
                        break;
                    case Direction.West:
                        panspeed = 49 - panspeed;
                        tiltspeed = 50;
                        break;
                    case Direction.North:
                        panspeed = 50;
                        tiltspeed = 51 + tiltspeed;
                        break;
                    case Direction.SouthEast:
                        panspeed = 51 + panspeed;
                        tiltspeed = 49 - tiltspeed;
                        break;
                    case Direction.SouthWest:
                        panspeed = 49 - panspeed;
                        tiltspeed = 49 - tiltspeed;
                        break;
                    case Direction.NorthEast:
                        panspeed = 51 + panspeed;
                        tiltspeed = 51 + tiltspeed;
                        break;
                    case Direction.NorthWest:
                        panspeed = 49 - panspeed;
                        tiltspeed = 51 + tiltspeed;
                        break;
                    default:
                        break;
                }
               
            }

            if (move.ZoomWay!= Direction.Invalid)
            {
                // 0x18 (24) is the zoom speed used when ZoomSpeed is 0xFF; ZoomIn then yields 75
                // and ZoomOut yields 25.
                zoomspeed = 0x18;
                if (move.ZoomSpeed != 0xFF)
                {
                    zoomspeed = move.ZoomSpeed*48/63;
                }
                switch (move.ZoomWay)
                {
                    case Direction.ZoomIn:
                        zoomspeed = 51 + zoomspeed;
                        break;
                    case Direction.ZoomOut:
                        zoomspeed = 49 - zoomspeed;
                        break;
                    default:
                        break;
                }
                
            }

            if (move.PanTiltWay!= Direction.Invalid || move.ZoomWay != Direction.Invalid)
            {
                string ptCmdHead=string.Empty;
                string zoomCmd=string.Empty;

                if(_properties==null)
                    _properties = new PropertyPanasonicAW();
                // PTMode 0 sends separate P and T commands while moving; any other mode, or a
                // zoom-only move, uses the combined PTS command. Example in mode 0: East at speed
                // 63 with no zoom packs "#P99", "#T50" and "#Z50", each ended by a carriage
                // return.
                if (_properties.PTMode == 0 && (panspeed != 50 || tiltspeed != 50))
                {
                    string ptCmdP = string.Format("P{0:D2}", panspeed);
                    string ptCmdT = string.Format("T{0:D2}", tiltspeed);
                    ptCmdHead = ptCmdP + ETX + STX + ptCmdT;
                    // The stop form is remembered so that StopAction halts pan/tilt with the same
                    // command family that started it.
                    _ptStopCmd = STX+"P50\r#T50\r";
                }
                else
                {
                    ptCmdHead = string.Format("PTS{0:D2}{1:D2}", panspeed, tiltspeed);
                    _ptStopCmd = STX+"PTS5050\r";
                }

                // Zoom is always included; it stays at 50 (stop) when no zoom was requested.
                zoomCmd= string.Format("Z{0:D2}", zoomspeed); //Start zoom in/out and serve
                moveCmd = STX+ptCmdHead + ETX + STX+zoomCmd + ETX;
                PackCmd(moveCmd);
            }
            else 
            {
                // A request with neither a pan/tilt nor a zoom direction is treated as stop.
                StopAction();
            }
        }

        /// <summary>
        /// Packs the remembered pan/tilt stop followed by zoom stop and focus stop in one buffer.
        /// </summary>
        protected override void StopAction()
        {
            string stopCmd=_ptStopCmd+STX+"Z50\r#F50\r";
            PackCmd(stopCmd);
        }

        /// <summary>
        /// Writes the ASCII bytes of cmd from the start of data and sets length. Bytes past length
        /// left by older commands remain but are not counted. A command longer than data makes
        /// Array.Copy throw.
        /// </summary>
        private void PackCmd(string cmd)
        {
            byte[] buffer=Encoding.ASCII.GetBytes(cmd);
            Array.Copy(buffer, 0, data, 0, buffer.Length);
            length = buffer.Length;
            _logger.Debug("Pack command " + cmd);
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            /*
             * #M00~#M99   preset set,
             * #R00~#R99     recall
             * #C00~#C99   clear
             */
            if (index > MaxPreset)
                return;

            string presetCmd = STX.ToString();

            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    presetCmd += "M";
                    break;
                case PresetSubFunction.Go:
                    presetCmd += "R";
                    break;
                case PresetSubFunction.Clear:
                    presetCmd += "C";
                    break;
                default:
                    break;
            }
            // Example: Go with index 7 packs "#R07" followed by a carriage return.
            presetCmd += index.ToString("D2") + ETX;
            PackCmd(presetCmd);
        }
    }
}
