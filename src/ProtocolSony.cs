/*
 * Encodes Sony VISCA commands for one camera, together with PropertySony, the settings that tune
 * zoom speed and the delay between commands. Focus, iris, preset and stop methods write one
 * variable-length frame into the inherited 256-byte data buffer, and length gives its size.
 * FreeMove instead builds a pan/tilt frame and a zoom frame through PreparePanTiltItem and
 * PrepareZoomItem and wraps them in DelayedCommandItem objects. It serializes that list and copies
 * the result into data. _stopFlags records which motions were started, so a stop is produced only
 * for a motion still running. QueryPosition and GotoPosition bypass the buffer and talk to the
 * output directly, reading replies through ReadResponse.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ALDEREL.PTZ.Core.Forms;
using Alderel.Share;
using System.Windows.Forms;
using System.ComponentModel;
using ALDEREL.PTZ.Core.Output;

namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// Settings that the Sony dialog edits and that ShowProperties and SetProperties serialize. The
    /// defaults give constant-speed zoom, a variable zoom speed range of 0 to 7, and a command
    /// delay of 50 that each DelayedCommandItem receives.
    /// </summary>
    public class PropertySony
    {
        public bool IsConstantZoom { get; set; }
        public int ZoomSpeedMin { get; set; }
        public int ZoomSpeedMax { get; set; }
        public int CommandDelay { get; set; }

        public PropertySony()
        {
            IsConstantZoom = true;
            ZoomSpeedMin = 0;
            ZoomSpeedMax = 7;
            CommandDelay = 50;
        }
    }

    [DisplayName("Sony(VISCA)")]
    class ProtocolSony:ProtocolBase
    {
        /// <summary>
        /// ShowProperties and SetProperties replace this object rather than edit it.
        /// </summary>
        protected PropertySony _properties = default(PropertySony);
        /// <summary>
        /// Sizes both the reusable send buffer and the receive buffer in ReadResponse; FreeMove's
        /// serialized command list is copied into the send buffer.
        /// </summary>
        const int ProtocolLength = 256;
        const string unsupportedInfo = "Sony protocol doesn't support this operation. ";

        const int IrisOpenCommand = 0x02;
        const int IrisCloseCommand = 0x03;

        const int FocusFarStandard = 0x02;
        const int FocusNearStandard = 0x03;
        const byte FocusFarCommand = 0x20;
        const byte FocusNearCommand = 0x30;

        /// <summary>
        /// With IsConstantZoom set, the Standard values are sent as they are. Otherwise
        /// PrepareZoomItem adds the mapped speed to the Command value, e.g. zoom in at speed 3
        /// gives 0x20 + 3 = 0x23.
        /// </summary>
        const int ZoomInStandard = 0x02;
        const int ZoomOutStandard = 0x03;
        const byte ZoomInCommand = 0x20;
        const byte ZoomOutCommand = 0x30;

        /// <summary>
        /// Memory sub-commands that FillPresetCommand writes into byte 4.
        /// </summary>
        const int ClearPresetCommand = 0x00;
        const int SetPresetCommand = 0x01;
        const int GotoPresetCommand = 0x02;

        const int FocusSpeed = 0x07;
        const byte ZoomSpeed = 0x07;

        /// <summary>
        /// Default top pan and tilt speeds. PreparePanTiltItem replaces them with the SonyMaxPan or
        /// SonyMaxTilt property values when those are present.
        /// </summary>
        const int MaxMoveSpeedX = 0x18;//Pan
        const int MaxMoveSpeedY = 0x14;//Tilt

        /// <summary>
        /// Bits kept in _stopFlags: a move sets its bit and the matching stop clears it. FreeMove
        /// checks the pan/tilt and zoom bits to skip a stop for a motion that is not running.
        /// </summary>
        enum StopBits
        {
            PanTiltBit = 0x01,
            ZoomBits = 0x02,
            FocusBit = 0x04,
            IrisBit = 0x08,
        }

        int _stopFlags = 0;
        public ProtocolSony()
        {
            capabilities[PtzCapability.VariableSpeedZoom] = true;
            capabilities[PtzCapability.AutoFocus] = true;
            capabilities[PtzCapability.AutoIris] = true;
            capabilities[PtzCapability.ClearPreset] = true;
            capabilities[PtzCapability.Properties] = true;
            // No length is set here; each command method sets it after filling data.
            data = new byte[ProtocolLength];
            _properties = new PropertySony();
        }

        public override string ShowProperties()
        {
            // The dialog starts from the current settings, and only OK replaces them. The
            // serialized settings are returned either way, so Cancel returns the unchanged ones.
            frmSony form = new frmSony();
            form.Properties = _properties;
            if (form.ShowDialog() == DialogResult.OK)
            {
                _properties = form.Properties;
            }
            return SerializationHelper<PropertySony>.SaveToString(_properties);
        }

        public override void SetProperties(string properties)
        {
            base.SetProperties(properties);
            _properties = SerializationHelper<PropertySony>.LoadFromString(properties);

            // A string that deserializes to null falls back to the defaults, so _properties is not
            // null when this method returns.
            if (_properties == null)
            {
                _properties = new PropertySony();
            }
        }
        
        protected override void Iris(IrisSubFunction subFunc)
        {
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                    // Auto and manual iris are 6-byte frames that differ only in byte 4: 0x0B for
                    // auto and 0x03 for manual. The header byte is 0x80 plus ConvertAddress().
                    data[0] = (byte)(0x80 + ConvertAddress());
                    data[1] = 0x01;
                    data[2] = 0x04;
                    data[3] = 57;
                    data[4] = 0x0B;
                    data[5] = 0xFF;
                    length = 6;
                    break;

                case IrisSubFunction.Manual:
                    data[0] = (byte)(0x80 + ConvertAddress());
                    data[1] = 0x01;
                    data[2] = 0x04;
                    data[3] = 57;
                    data[4] = 0x3;
                    data[5] = 0xFF;
                    length = 6;
                    break;

                case IrisSubFunction.Open:
                    FillIrisCommand(IrisOpenCommand);
                    // Marks iris as moving; the Stop case clears this bit.
                    _stopFlags |= (int)StopBits.IrisBit;
                    break;

                case IrisSubFunction.Close:
                    FillIrisCommand(IrisCloseCommand);
                    _stopFlags |= (int)StopBits.IrisBit;
                    break;

                case IrisSubFunction.Stop:                    
                    // Stop writes zeros over bytes 0 to 5 instead of building an iris frame.
                    // StopAction does the same when the last 6-byte frame was an iris move, that
                    // is, when byte 3 is 11 (0x0B).
                    data[0] = data[1] = data[2] = data[3] = data[4] = data[5] = default(byte);
                    _stopFlags &= ~(int)StopBits.IrisBit;
                    break;                
            }
        }

        protected override void Preset(PresetSubFunction subFunc,byte index)
        {
            // All three cases go through FillPresetCommand, which turns the 1-based index into the
            // 0-based value that is sent.
            switch (subFunc)
            {
                case PresetSubFunction.Set:                    
                    FillPresetCommand(SetPresetCommand, index);
                    break;

                case PresetSubFunction.Go:                    
                    FillPresetCommand(GotoPresetCommand, index);
                    break;

                case PresetSubFunction.Clear:                    
                    FillPresetCommand(ClearPresetCommand, index);
                    break;                
            }
        }

        protected override void Focus(FocusSubFunction subFunc)
        {                        
            switch (subFunc)
            {
                case FocusSubFunction.Auto:                    
                    // Auto and manual focus differ only in byte 4: 0x02 for auto and 0x03 for
                    // manual.
                    data[0] = (byte)(0x80 + ConvertAddress());
                    data[1] = 0x01;
                    data[2] = 0x04;
                    data[3] = 56;
                    data[4] = 0x02;
                    data[5] = 0xFF;
                    length = 6;
                    break;

                case FocusSubFunction.Manual:
                    data[0] = (byte)(0x80 + ConvertAddress());
                    data[1] = 0x01;
                    data[2] = 0x04;
                    data[3] = 56;
                    data[4] = 0x03;
                    data[5] = 0xFF;
                    length = 6;
                    break;

                case FocusSubFunction.Far:
                    FillFocusCommand(FocusFarStandard);
                    _stopFlags |= (int)StopBits.FocusBit;
                    break;

                case FocusSubFunction.Near:
                    FillFocusCommand(FocusNearStandard);
                    _stopFlags |= (int)StopBits.FocusBit;
                    break;
                
                case FocusSubFunction.Stop:                    
                    // Option 0 is the focus stop, and it clears the bit that Far and Near set.
                    FillFocusCommand(0);
                    _stopFlags &= ~(int)StopBits.FocusBit;
                    break;                
            }
        }

        protected override void SelectCamera()
        {
            // Two messages are packed into one 9-byte send; the first ends at byte 3 and the
            // second at byte 8.
            data[0] = 0x88;//Broadcast
            data[1] = 0x30;//SelectDevice
            data[2] = 0x01;//Mode 0 : Uniformity Mode 1: Multi Mode
            data[3] = 0xFF;
            data[4] = 0x88;              
            data[5] = 0x01;
            data[6] = 0x00;
            data[7] = 0x01;//Address 1
            data[8] = 0xFF;
            length = 9;
        }

        protected override void FreeMove(byte[] coordinates)
        {
            // initialize
            var commands = new List<DelayedCommandItem>();
            // coordinates[0] and [3] decide whether pan/tilt and zoom start (any value but 0xFF)
            // or stop (0xFF). coordinates[1], [2] and [4] are the pan, tilt and zoom speeds tested
            // below.
            var item = new FreeMoveItem(coordinates);

            if (coordinates[0] != 0xFF)
            {
                // Pan, Tilt 
                if (coordinates[1] > 0 || coordinates[2] > 0)
                {
                    commands.Add(PreparePanTiltItem(item));
                    _stopFlags |= (int)StopBits.PanTiltBit;
                }
            }
            else
            {
                // stop only when it's moving
                if (coordinates[1] == 0 && coordinates[2] == 0)
                {
                    // For a pan/tilt stop request with both speeds zero, the frame is added only
                    // if the bit shows pan/tilt running. A stop request that still carries a
                    // non-zero speed adds nothing.
                    if ((_stopFlags & (int)StopBits.PanTiltBit) > 0)
                    {
                        commands.Add(PreparePanTiltItem(item));
                        _stopFlags &= ~(int)StopBits.PanTiltBit;
                    }
                    // do nothing, because it's already stopped
                }
            }
            

            if (coordinates[3] != 0xFF)
            {
                // Zoom
                if (coordinates[4] > 0)
                {
                    commands.Add(PrepareZoomItem(item));
                    _stopFlags |= (int)StopBits.ZoomBits;
                }
                // if item speed is zero ignore it                
            }
            else
            {
                // stop only when it's moving
                if ((_stopFlags & (int)StopBits.ZoomBits) > 0)
                {
                    commands.Add(PrepareZoomItem(item));
                    _stopFlags &= ~(int)StopBits.ZoomBits;
                }
                // do nothing, because it's already stopped
            }

            // in case neither Pan/Tilt nor Zoom needs to work, nothing is sent
            if (commands.Count == 0)
            {
                length = 0;
                return;
            }

            // serialize
            var bytes = DelayedCommandSerializer.Serialize(commands);

            // copy to internal buffer
            Array.Copy(bytes, data, bytes.Length);
            // From here on, length covers the whole serialized list rather than a single frame.
            length = bytes.Length;
        }

        public override bool QueryPosition(AsyncOutputterBase output, out double pan, out double tilt, out double zoom)
        {
            // Bit 0x01 records a valid zoom reply and bit 0x02 a valid pan/tilt reply; the method
            // returns true only when both have arrived.
            int reason = 0;
            zoom = tilt = pan = 0.0;

            try
            {
                // query zoom
                byte[] buf = new byte[] { (byte)(0x80 + address), 0x09, 0x04, 0x47, 0xFF };
                // The inquiry is written straight to output, followed by a 10 ms wait before
                // ReadResponse starts polling.
                output.Write(buf, 0, buf.Length);
                Thread.Sleep(10);
                byte[] response = ReadResponse(output);
                if (response != null && response.Length >= 7)
                {
                    // A valid reply has a zero low nibble in byte 0, 0x50 in byte 1 and 0xFF in
                    // byte 6. Any other reply leaves zoom at 0 and its bit clear.
                    if ((response[0] & 0xF) == 0 && response[1] == 0x50 && response[6] == 0xFF)
                    {
                        // Bytes 2 to 5 each carry one 4-bit digit of a 16-bit value. For example,
                        // 01 02 03 04 gives 0x1234 = 4660, so zoom is 0.466.
                        int zoomCode = response[2] << 12 | response[3] << 8 | response[4] << 4 | response[5];
                        zoom = zoomCode * 1.0 / 10000;
                        reason |= 0x01;
                    }
                }

                // query pan/tilt
                buf = new byte[] { (byte)(0x80 + address), 0x09, 0x06, 0x12, 0xFF };
                output.Write(buf, 0, buf.Length);
                Thread.Sleep(10);
                response = ReadResponse(output);
                if (response != null && response.Length >= 11)
                {
                    if ((response[0] & 0xF) == 0 && response[1] == 0x50 && response[10] == 0xFF)
                    {
                        // Pan is read from bytes 2 to 5 and tilt from bytes 6 to 9, decoded the
                        // same way as zoom. The codes are not sign-extended, so with one digit per
                        // byte both land between 0 and 6.5535.
                        int panCode = response[2] << 12 | response[3] << 8 | response[4] << 4 | response[5];
                        int tiltCode = response[6] << 12 | response[7] << 8 | response[8] << 4 | response[9];
                        pan = panCode * 1.0 / 10000;
                        tilt = tiltCode * 1.0 / 10000;
                        reason |= 0x02;
                    }
                }
            }
            catch (Exception)
            {
                // failed to read
                return false;
            }

            // This line is reached only without an exception. If only one reply was valid, such as
            // zoom decoded but not pan/tilt, the method returns false while keeping the decoded
            // value.
            return reason == 0x03;
        }

        /// <summary>
        /// Loops until a frame starting with the reply header and ending with 0xFF is found; with
        /// no such frame within about a second it returns null.
        /// </summary>
        byte[] ReadResponse(AsyncOutputterBase output)
        {
            // Each Read appends after response_length, so a reply split over several reads is
            // reassembled in this buffer.
            byte[] result = new byte[ProtocolLength];
            int response_length = 0;
            byte[] buffer = null;
            for (int attempt = 0; attempt < 100; attempt++)
            {
                int count = output.Read(result, response_length, result.Length - response_length);
                response_length += count;

                bool found_end = false;
                for (int index = 0; index < response_length - 1; index++)
                {
                    // The expected header is 0x80 plus the address shifted into the high nibble
                    // (0x90 for address 1), followed by 0x50. Bytes before it are skipped.
                    if (result[index] == 0x80 + (address << 4) && result[index + 1] == 0x50)
                    {
                        // found start
                        int end = Array.FindIndex(result, index, p => p == 0xFF);
                        if (end < 0)
                        {
                            // need to read more
                            break;
                        }
                        // The copied frame runs from the header through the 0xFF inclusive; e.g. a
                        // header at 2 and 0xFF at 8 give 7 bytes.
                        buffer = new byte[end + 1 - index];
                        Array.Copy(result, index, buffer, 0, buffer.Length);
                        found_end = true;
                        break;
                    }
                }
                if (found_end)
                {
                    break;
                }

                // wait for output
                Thread.Sleep(10);
            }

            return buffer;
        }

        public override void GotoPosition(AsyncOutputterBase output, double pan, double tilt, double zoom, int mask)
        {
            // convert decimal to hex data and send it immediately
            int zf = (int)(zoom * 10000);
            // zoom * 10000 is truncated and its low 16 bits are split into four nibble bytes, the
            // inverse of QueryPosition's decoding. For example, 0.466 gives 4660 = 0x1234 and the
            // bytes 01 02 03 04.
            byte[] buf = new byte[]
            {
                (byte)(0x80 + address),
                0x01, 
                0x04, 
                0x47, 
                (byte)(zf >> 12 & 0xF), 
                (byte)(zf >> 8 & 0xF), 
                (byte)(zf >> 4 & 0xF), 
                (byte)(zf & 0xF), 
                0xFF
            };
            // The zoom frame is written before the pan/tilt frame, with no delay and no reply read
            // between them.
            output.Write(buf, 0, buf.Length);

            // Negative angles go through two's complement: pan -0.1 gives -1000, whose low 16 bits
            // 0xFC18 become the bytes 0F 0C 01 08.
            int pf = (int)(pan * 10000);
            int tf = (int)(tilt * 10000);
            buf = new byte[] {
                (byte)(0x80 + address),
                0x01, 
                0x06,
                0x02, 
                0x8C, 
                0x8C, 
                (byte)(pf >> 12 & 0xF), 
                (byte)(pf >> 8 & 0xF), 
                (byte)(pf >> 4 & 0xF), 
                (byte)(pf & 0xF), 
                (byte)(tf >> 12 & 0xF), 
                (byte)(tf >> 8 & 0xF), 
                (byte)(tf >> 4 & 0xF), 
                (byte)(tf & 0xF), 
                0xFF
            };
            output.Write(buf, 0, buf.Length);
        }

        private DelayedCommandItem PrepareZoomItem(FreeMoveItem fmItem)
        {
            // map speed to VISCA
            byte option = (byte)Constants.MapTo(fmItem.ZoomSpeed, 100, _properties.ZoomSpeedMin, _properties.ZoomSpeedMax);
            // With variable zoom, a zoom speed of 0xFF replaces the mapped value with the midpoint
            // of the range: (0 + 7) / 2 = 3 with the defaults.
            if (fmItem.ZoomSpeed == 0xFF && !_properties.IsConstantZoom)
            {
                // always set to medium speed
                option = (byte)((_properties.ZoomSpeedMin + _properties.ZoomSpeedMax) / 2);
            }
            // Zoom
            switch (fmItem.ZoomWay)
            {
                case Direction.Invalid:
                    // Option 0 builds the zoom stop frame.
                    FillZoomCommand(0);
                    break;

                case Direction.ZoomIn:
                    if (_properties.IsConstantZoom)
                    {
                        FillZoomCommand(ZoomInStandard);
                    }
                    else
                    {
                        FillZoomCommand((byte)(ZoomInCommand + option));
                    }
                    break;

                case Direction.ZoomOut:
                    if (_properties.IsConstantZoom)
                    {
                        FillZoomCommand(ZoomOutStandard);
                    }
                    else
                    {
                        FillZoomCommand((byte)(ZoomOutCommand + option));
                    }
                    break;
            }
            // The item is built from the shared data buffer and the current length, with
            // CommandDelay as its delay.
            return new DelayedCommandItem(_properties.CommandDelay, data, length);
        }

        private DelayedCommandItem PreparePanTiltItem(FreeMoveItem fmItem)
        {
            int maxPanSpeed = MaxMoveSpeedX;
            int maxTiltSpeed = MaxMoveSpeedY;
            // A later matching property overrides an earlier one. A value that is not an integer
            // makes Int32.Parse throw FormatException.
            foreach (var item in Properties)
            {
                if(item.Name == PropertyItem.SonyMaxPan)
                {
                    maxPanSpeed = Int32.Parse(item.Value);
                }
                if(item.Name == PropertyItem.SonyMaxTilt)
                {
                    maxTiltSpeed = Int32.Parse(item.Value);
                }
            }
            // Speeds arrive on a 0–0x3F scale and are mapped into the range from 0 to the maximum.
            byte panSpeed = (byte)Constants.MapTo(fmItem.PanSpeed, 0x3F, 0, maxPanSpeed);
            byte tiltSpeed = (byte)Constants.MapTo(fmItem.TiltSpeed, 0x3F, 0, maxTiltSpeed);
            // Frame layout: header, 0x01 0x06 0x01, pan speed, tilt speed, pan direction, tilt
            // direction, 0xFF. Byte 6 is 0x01 for west, 0x02 for east and 0x03 for none; byte 7 is
            // 0x01 for north, 0x02 for south and 0x03 for none.
            data[0] = (byte)(0x80 + ConvertAddress());
            data[1] = 0x01;
            data[2] = 0x06;
            data[3] = 0x01;
            data[8] = 0xFF;
            length = 9;
            switch (fmItem.PanTiltWay)
            {
                case Direction.Invalid:
                    // Invalid is the stop: both speeds 1 and both directions 0x03, the same bytes
                    // that StopAction writes.
                    data[4] = 0x01;
                    data[5] = 0x01;
                    data[6] = 0x03;
                    data[7] = 0x03;
                    break;

                case Direction.East:
                    data[4] = panSpeed;
                    data[5] = 0x01;
                    data[6] = 0x02;
                    data[7] = 0x03;                    
                    break;

                case Direction.West:
                    data[4] = panSpeed;
                    data[5] = 0x01;
                    data[6] = 0x01;
                    data[7] = 0x03;
                    break;

                case Direction.North:
                    // In a single-axis move, the idle axis still gets speed 0x01.
                    data[4] = 0x01;
                    data[5] = tiltSpeed;
                    data[6] = 0x03;
                    data[7] = 0x01;
                    break;

                case Direction.South:
                    data[4] = 0x01;
                    data[5] = tiltSpeed;
                    data[6] = 0x03;
                    data[7] = 0x02;
                    break;

                case Direction.NorthEast:
                    data[4] = panSpeed;
                    data[5] = tiltSpeed;
                    data[6] = 0x02;
                    data[7] = 0x01;
                    break;

                case Direction.NorthWest:
                    data[4] = panSpeed;
                    data[5] = tiltSpeed;
                    data[6] = 0x01;
                    data[7] = 0x01;
                    break;

                case Direction.SouthEast:
                    data[4] = panSpeed;
                    data[5] = tiltSpeed;
                    data[6] = 0x02;
                    data[7] = 0x02;
                    break;

                case Direction.SouthWest:
                    data[4] = panSpeed;
                    data[5] = tiltSpeed;
                    data[6] = 0x01;
                    data[7] = 0x02;
                    break;
            }
            return new DelayedCommandItem(_properties.CommandDelay, data, length);
        }

        protected override void StopAction()
        {
            // Length 6 means the last frame was one of the 6-byte frames. Byte 4 is set to 0x00,
            // the option that FillFocusCommand and FillZoomCommand receive for a stop.
            if (length == 6)
            {
                if (data[3] == 11)
                {
                    data[0] = data[1] = data[2] = data[3] = data[4] = data[5] = default(byte);
                }
                data[4] = 0x00;
            }
            else
            {
                // Any other length takes this branch, including 9 for pan/tilt, 7 for a preset or
                // the serialized length left by FreeMove. The result is a pan/tilt stop with the
                // same bytes as PreparePanTiltItem's Invalid case.
                data[4] = 0x01;
                data[5] = 0x01;
                data[6] = 0x03;
                data[7] = 0x03;
                FillFreeMoveCommand();
            }
        }

        void FillAuxCommand(byte value1, byte value2)
        {
            data[0] = (byte)(0x80 + ConvertAddress());
            data[1] = 0x01;
            data[2] = 0x04;
            data[3] = value1;
            data[4] = value2;
            data[5] = 0xFF;
            length = 6;
        }

        void FillIrisCommand(byte option)
        {
            data[0] = (byte)(0x80 + ConvertAddress());
            data[1] = 0x01;
            data[2] = 0x04;
            data[3] = 0x0B;//Iris And Shutter
            data[4] = option;
            data[5] = 0xFF;
            length = 6;
        }

        void FillFocusCommand(byte option)
        {
            data[0] = (byte)(0x80 + ConvertAddress());
            data[1] = 0x01;
            data[2] = 0x04;
            data[3] = 0x08;//Focus
            data[4] = option;
            data[5] = 0xFF;
            length = 6;
        }

        void FillZoomCommand(byte option)
        {
            data[0] = (byte)(0x80 + ConvertAddress());
            data[1] = 0x01;
            data[2] = 0x04;
            data[3] = 0x07;//Zoom
            data[4] = option;
            data[5] = 0xFF;
            length = 6;
        }

        /// <summary>
        /// Preset indexes are 1-based here and 0-based in the frame. Index 1 sends 0x00, and index
        /// 0 wraps to 0xFF through the byte cast.
        /// </summary>
        void FillPresetCommand(byte option, byte position)
        {
            data[0] = (byte)(0x80 + ConvertAddress());
            data[1] = 0x01;
            data[2] = 0x04;
            data[3] = 0x3F;//Memory
            data[4] = option;
            data[5] = (byte)(position - 1);//Make sure the correct value is used for SonyVisca
            data[6] = 0xFF;
            length = 7;
        }

        /// <summary>
        /// Writes only the header and terminator of the 9-byte pan/tilt frame, so the caller must
        /// already have filled bytes 4 to 7.
        /// </summary>
        void FillFreeMoveCommand()
        {               
            data[0] = (byte)(0x80 + ConvertAddress());
            data[1] = 0x01;
            data[2] = 0x06;
            data[3] = 0x01;
            data[8] = 0xFF;
            length = 9;
        }
    }
}
