/*
 * Builds Canon VC serial frames. Each frame is 0xff, the address as two ASCII characters, a zero
 * byte, a command ID, one or more ASCII-encoded parameter bytes, and the 0xef end mark. Simple
 * requests leave one frame in data with length set to its size. Initialize, StopAction and
 * FreeMove with pan/tilt fill frames one at a time and wrap each in a DelayedCommandItem with
 * CanonCommandDelay. They then pass the list to DelayedCommandSerializer and copy the result back
 * over data. Each item is created right after its frame is filled and before the next Fill call
 * rewrites the same buffer, so that order must be kept.
 */
using System;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core
{
    [System.ComponentModel.DisplayName("Canon VC")]
    class ProtocolCanon : ProtocolBase
    {
        /// <summary>
        /// Nominal frame size; the buffer is ten times this so it can hold serialised chains.
        /// </summary>
        const int ProtocolLength = 64;
        const int MinIrisValue = 2;
        const int MaxIrisValue = 11;
        const int DefaultIrisValue = 6;

        #region command IDs

        const byte SetPresetCommandID = 0x89;
        const byte GoToPresetCommandID = 0x8a;

        const byte FocusCommandID = 0xa1;
        const byte ZoomCommandID = 0xa2;
        const byte IrisCommandID = 0xa5;

        const byte PanSpeedSetID = 0x50;
        const byte TiltSpeedSetID = 0x51;

        const byte CascadeCommandID = 0x8f;

        #endregion

        #region ptz speed range

        const int MinPanSpeed = 8;
        const int MaxPanSpeed = 0x320; // 800
        const int MinTiltSpeed = 8;
        const int MaxTiltSpeed = 0x26e;// 622

        #endregion

        const byte Header = 0xff;
        const byte EndMark = 0xef;

        const string UnsupportedInfo = @"Canon protocol doesn't support this command.";
        /// <summary>
        /// Delay given to every DelayedCommandItem built in this class.
        /// </summary>
        const int CanonCommandDelay = 0;

        public ProtocolCanon()
        {
            // Iris is marked unsupported and auto focus supported in the inherited capability
            // table.
            capabilities[PtzCapability.Iris] = false; 
            capabilities[PtzCapability.AutoFocus] = true;

            data = new byte[10 * ProtocolLength];

            data[0] = Header;
            // Until a command is built, length covers all 64 bytes with only the header set.
            length = ProtocolLength;
        }

        protected override void Initialize()
        {
            List<DelayedCommandItem> commands = new List<DelayedCommandItem>();
            // The configured address is saved because the first two cascade frames go to address
            // 0. It must be restored before the port and focus frames are built, or those would
            // also go to address 0.
            byte orgAddress = Address;
            //general call address
            Address = 0x00;
            // Cascade parameters 0 and 1 become the characters '0' and '1' through
            // FillRegularCommand's + 48.
            this.FillRegularCommand(CascadeCommandID, 0x00);
            commands.Add(new DelayedCommandItem(CanonCommandDelay, this.data, this.length));
            this.FillRegularCommand(CascadeCommandID, 0x01);
            commands.Add(new DelayedCommandItem(CanonCommandDelay, this.data, this.length));

            //port 4 precedence
            Address = orgAddress;
            //Cascade_COM4_command
            FillRegularCommand(0x90, 0x00);
            commands.Add(new DelayedCommandItem(CanonCommandDelay, this.data, this.length));
            //COM1_system_mode
            FillRegularCommand(0x94, 0x01);
            commands.Add(new DelayedCommandItem(CanonCommandDelay, this.data, this.length));

            //auto focus
            FillRegularCommand(0x86, 0x00);
            commands.Add(new DelayedCommandItem(CanonCommandDelay, this.data, this.length));

            FillRegularCommand(0xa0, 0x01);
            commands.Add(new DelayedCommandItem(CanonCommandDelay, this.data, this.length));

            // The six frames are replaced by their serialised form, and length becomes that size
            // instead of a single frame's 7.
            byte[] initCommand = DelayedCommandSerializer.Serialize(commands);
            Array.Copy(initCommand, this.data, initCommand.Length);
            this.length = initCommand.Length;
        }

        protected override void Focus(FocusSubFunction subFunc)
        {
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                    FillRegularCommand(FocusCommandID, 0x00);
                    break;
                case FocusSubFunction.Manual:
                    FillRegularCommand(FocusCommandID, 0x01);
                    break;
                case FocusSubFunction.Far:
                    FillRegularCommand(FocusCommandID, 0x03);
                    break;
                case FocusSubFunction.Near:
                    FillRegularCommand(FocusCommandID, 0x02);
                    break;
                case FocusSubFunction.Stop:
                    // Focus stop leaves length 0, so no bytes are prepared for this request.
                    this.length = 0;
                    break;
                default:
                    break;
            }
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
             switch (subFunc)
            {
                case PresetSubFunction.Set:
                    // The preset index becomes the ASCII-offset parameter, so preset 5 gives 0x35.
                    // Because the sum is cast to a byte, indexes above 207 wrap.
                    FillRegularCommand(SetPresetCommandID, index);
                    break;
                case PresetSubFunction.Go:
                    FillRegularCommand(GoToPresetCommandID, index);
                    break;
                case PresetSubFunction.Clear:
                    throw new UnsupportedException(UnsupportedInfo);
                default:
                    break;
            }
        }

        protected override void FreeMove(byte[] coordinates)
        {
            List<DelayedCommandItem> commandList = new List<DelayedCommandItem>();
            DelayedCommandItem command;
            FreeMoveItem freeMove = new FreeMoveItem(coordinates);
            // Pan/tilt takes precedence: when a pan/tilt direction is present, a zoom request in
            // the same call is not sent. With neither present, StopAction runs.
            if (freeMove.PanTiltWay != Direction.Invalid)
            {
                // Speeds 0-63 are mapped linearly onto the device ranges with integer division:
                // PanSpeed 32 gives 8 + 792 * 32 / 63 = 410, and 63 gives 800.
                int panSpeed = MinPanSpeed + (MaxPanSpeed - MinPanSpeed) * freeMove.PanSpeed / 63;
                int tiltSpeed = MinTiltSpeed + (MaxTiltSpeed - MinTiltSpeed) * freeMove.TiltSpeed / 63;
                this.FillAdvancedCommand(PanSpeedSetID, panSpeed);
                
                // The item is built before the next Fill call overwrites data with the tilt frame.
                command = new DelayedCommandItem(CanonCommandDelay, data, this.length);
                commandList.Add(command);

                this.FillAdvancedCommand(TiltSpeedSetID, tiltSpeed);
                command = new DelayedCommandItem(CanonCommandDelay, data, this.length);
                commandList.Add(command);

                // The direction comes from the first coordinate byte cast to Direction.
                this.FillPanTiltStartStop(((Direction)coordinates[0]));
                command = new DelayedCommandItem(CanonCommandDelay, data, this.length);
                commandList.Add(command);

                // The pan speed, tilt speed and start frames are serialised in that order and
                // copied over data.
                byte[] panTiltCommand = DelayedCommandSerializer.Serialize(commandList);
                Array.Copy(panTiltCommand, this.data, panTiltCommand.Length);
                this.length = panTiltCommand.Length;
            }
            else if (freeMove.ZoomWay != Direction.Invalid)
            {
                if (freeMove.ZoomWay == Direction.ZoomIn)
                {
                    // Zoom in uses parameter 2 and zoom out uses 1; StopAction uses 0.
                    this.FillRegularCommand(ZoomCommandID, 2);
                }
                else if (freeMove.ZoomWay == Direction.ZoomOut)
                {
                    this.FillRegularCommand(ZoomCommandID, 1);
                }
            }
            else
                StopAction();
        }

        protected override void StopAction()
        {
            List<DelayedCommandItem> commandList = new List<DelayedCommandItem>();
            // Invalid falls to DecodeDirection's default, which gives '0','0'; this is the
            // pan/tilt half of the stop chain.
            FillPanTiltStartStop(Direction.Invalid);
            DelayedCommandItem command = new DelayedCommandItem(CanonCommandDelay, data, this.length);
            commandList.Add(command);

            FillRegularCommand(ZoomCommandID, 0);
            command = new DelayedCommandItem(CanonCommandDelay, data, this.length);
            commandList.Add(command);

            byte[] panTiltZoomCommand = DelayedCommandSerializer.Serialize(commandList);
            Array.Copy(panTiltZoomCommand, this.data, panTiltZoomCommand.Length);
            this.length = panTiltZoomCommand.Length;
        }
        #region Private methods
        /// <summary>
        /// Eight-byte frame: command 0x60 followed by the pan code and the tilt code from
        /// DecodeDirection.
        /// </summary>
        private void FillPanTiltStartStop(Direction direction)
        {
            byte code1, code2;
            DecodeDirection(direction, out code1, out code2);
            FillAddress();
            data[3] = 0;
            data[4] = 0x60;
            data[5] = code1;
            data[6] = code2;
            data[7] = EndMark;

            length = 8;
        }

        /// <summary>
        /// code1 holds the pan axis (1 east, 2 west) and code2 the tilt axis (1 north, 2 south),
        /// with 0 for none. Both are then shifted to ASCII digits, so NorthWest gives '2','1'.
        /// </summary>
        private void DecodeDirection(Direction direction, out byte code1, out byte code2)
        {
            code1 = code2 = 0;
            switch (direction)
            {
                case Direction.East:
                    code1 = 1;
                    code2 = 0;
                    break;
                case Direction.West:
                    code1 = 2;
                    code2 = 0;
                    break;
                case Direction.North:
                    code1 = 0;
                    code2 = 1;
                    break;
                case Direction.South:
                    code1 = 0;
                    code2 = 2;
                    break;
                case Direction.NorthEast:
                    code1 = 1;
                    code2 = 1;
                    break;
                case Direction.NorthWest:
                    code1 = 2;
                    code2 = 1;
                    break;
                case Direction.SouthEast:
                    code1 = 1;
                    code2 = 2;
                    break;
                case Direction.SouthWest:
                    code1 = 2;
                    code2 = 2;
                    break;
                default:
                    break;
            }

            // general query 'returns 48'
            code1 += 48;
            code2 += 48;
        }

        /// <summary>
        /// Seven-byte frame with a single ASCII-offset parameter; parameter 1 becomes 0x31.
        /// </summary>
        private void FillRegularCommand(byte command, byte parameter)
        {
            FillAddress();
            data[3] = 0;
            data[4] = command;
            data[5] = (byte)(48 + parameter);
            data[6] = EndMark;

            length = 7;
        }

        private void FillAdvancedCommand(byte command, int value)
        {
            //the parameter value MUST be from 000h to FFFh
            char[] tmpStr = string.Format("{0:X3}", value).ToCharArray();

            FillAddress();
            data[3] = 0;
            data[4] = command;
            data[5] = (byte)tmpStr[0];
            data[6] = (byte)tmpStr[1];
            data[7] = (byte)tmpStr[2];
            data[8] = EndMark;

            length = 9;
        }

        private void FillIrisCommand(int iris)
        {
            // The iris position is offset by 0x900, so iris 6 is sent as "906".
            FillAdvancedCommand(IrisCommandID, 0x900 + iris);
        }

        //header (0xff) + addr ('0', hex number) + addr ('0', hex number)
        private void FillAddress()
        {
            // The first address character is fixed at '0' and the second is '0' plus Address, so
            // address 3 gives '3'.
            data[0] = Header;
            data[1] = (byte)(48 + 0);
            data[2] = (byte)(48 + this.Address);
        }
        #endregion
    }
}
