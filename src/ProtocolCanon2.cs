/*
 * Builds Canon XU/BU serial frames with the same 0xff ... 0xef shape, but byte 3 is 1 and both
 * address characters are fixed at '0'. Each Fill method writes its frame into the shared data
 * buffer and also returns a new array copied from it. This lets FreeMove and StopAction collect
 * several frames without later Fill calls changing earlier ones. Those frames are wrapped in
 * DelayedCommandItems with delay 10, serialised, and copied back over data, with length set to the
 * result. Pan/tilt uses a single direction code, so DecodeDirection reduces a diagonal move to one
 * axis.
 */
using System;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core
{
    [System.ComponentModel.DisplayName("Canon XU/BU")]
    class ProtocolCanon2 : ProtocolBase
    {
        const int ProtocolLength = 64;
        const int MinIrisValue = 2;
        const int MaxIrisValue = 11;
        const int DefaultIrisValue = 6;

        #region command IDs

        const byte SetPresetCommandID = 0x82;
        const byte GoToPresetCommandID = 0x83;

        const byte FocusCommandID = 0xa1;// USED
        const byte ZoomCommandID = 0xa2;// USED
        const byte IrisCommandID = 0xa5;

        const byte PanSpeedSetID = 0x50;//USED
        const byte TiltSpeedSetID = 0x51;//USED

        const byte CascadeCommandID = 0x8f;

        #endregion

        #region ptz speed range

        const int MinPanSpeed = 8;
        /// <summary>
        /// Device speed range for pan (8-2075) and, below, tilt (8 to 0x67c = 1660); both are sent
        /// as three hex digits.
        /// </summary>
        const int MaxPanSpeed = 2075;
        const int MinTiltSpeed = 8;
        const int MaxTiltSpeed = 0x67c;

        #endregion

        const byte Header = 0xff;
        const byte EndMark = 0xef;

        const string UnsupportedInfo = @"Canon XU/BU protocol doesn't support this command.";

        public ProtocolCanon2()
        {
            // The buffer must hold the longest serialised chain, four frames with their delays
            // (72 bytes).
            data = new byte[2 * ProtocolLength];

            data[0] = Header;
            // length starts at 64 with only the header written.
            length = ProtocolLength;
            capabilities[PtzCapability.Iris] = false;
            capabilities[PtzCapability.AutoFocus] = true;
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
                    // Focus stop sends parameter 1, which is the same frame as Manual.
                    FillRegularCommand(FocusCommandID, 0x01);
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
                    // Set goes through FillSystemCommand; the byte index gives a zero high part,
                    // so preset 3 becomes '0','3'.
                    FillSystemCommand(SetPresetCommandID, index);
                    break;
                case PresetSubFunction.Go:
                    // Go uses FillGotoPreset, which adds the speed and action bytes after the
                    // preset number.
                    FillGotoPreset(GoToPresetCommandID, index);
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
            
            FreeMoveItem freeMove = new FreeMoveItem(coordinates);


            byte[] ptzCmd = null;
            if (freeMove.PanTiltWay != Direction.Invalid)
            {
                // Speeds come straight from coordinates[1] and [2] and are mapped linearly with
                // integer division: 32 gives 8 + 2067 * 32 / 63 = 1057 (0x421), and 63 gives 2075.
                int panSpeed = MinPanSpeed + (MaxPanSpeed - MinPanSpeed) * coordinates[1] / 63;
                int tiltSpeed = MinTiltSpeed + (MaxTiltSpeed - MinTiltSpeed) * coordinates[2] / 63;

                ptzCmd = this.FillAdvancedCommand(PanSpeedSetID, panSpeed);
                commandList.Add(new DelayedCommandItem(10, ptzCmd, ptzCmd.Length));
                ptzCmd = this.FillAdvancedCommand(TiltSpeedSetID, tiltSpeed);
                commandList.Add(new DelayedCommandItem(10, ptzCmd, ptzCmd.Length));
                // The whole coordinates array is passed so DecodeDirection can read both the
                // direction byte and the two speeds.
                ptzCmd = this.FillPanTiltStartStop(coordinates);
                commandList.Add(new DelayedCommandItem(10, ptzCmd, ptzCmd.Length));
            }
            // Zoom is checked separately from pan/tilt, so a pan/tilt move with zoom yields four
            // frames in one chain.
            if (freeMove.ZoomWay != Direction.Invalid)
            {
                switch (freeMove.ZoomWay)
                {
                    case Direction.ZoomIn:
                        // Zoom in uses parameter 2 and zoom out uses 1; StopAction sends 0.
                        ptzCmd = this.FillRegularCommand(ZoomCommandID, 0x02);
                        break;
                    case Direction.ZoomOut:
                        ptzCmd = this.FillRegularCommand(ZoomCommandID, 0x01);
                        break;
                    default:
                        break;
                }
                commandList.Add(new DelayedCommandItem(10, ptzCmd, ptzCmd.Length));
            }
            // With no pan/tilt and no zoom, the call falls back to StopAction instead of
            // serialising an empty list.
            if (commandList.Count > 0)
            {
                byte[] ptzCommandList = DelayedCommandSerializer.Serialize(commandList);
                Array.Copy(ptzCommandList, this.data, ptzCommandList.Length);
                length = ptzCommandList.Length;
            }
            else
            {
                StopAction();
            }
        }

        protected override void StopAction()
        {
            List<DelayedCommandItem> commandList = new List<DelayedCommandItem>();
            DelayedCommandItem command;
            byte[] ptzCmd = null;

            // The direction byte is set to Header and both speed bytes stay 0 before the array is
            // handed to FillPanTiltStartStop.
            byte[] speeds =  new byte[3];
            speeds[0] = Header;
            ptzCmd = this.FillPanTiltStartStop(speeds);
            command = new DelayedCommandItem(10, ptzCmd, ptzCmd.Length);
            commandList.Add(command);

            ptzCmd = this.FillRegularCommand(ZoomCommandID, 0);
            command = new DelayedCommandItem(10, ptzCmd, ptzCmd.Length);
            commandList.Add(command);

            // The chain is pan/tilt, zoom 0, then focus parameter 1, each 7 bytes with delay 10.
            ptzCmd = this.FillRegularCommand(FocusCommandID, 1);
            command = new DelayedCommandItem(10, ptzCmd, ptzCmd.Length);
            commandList.Add(command);

            byte[] panTiltZoomFocusCommand = DelayedCommandSerializer.Serialize(commandList);
            Array.Copy(panTiltZoomFocusCommand, this.data, panTiltZoomFocusCommand.Length);
            length = panTiltZoomFocusCommand.Length;
        }

        /// <summary>
        /// Leaves only the single 7-byte 0x58 frame in data; nothing is serialised here.
        /// </summary>
        protected override void Initialize()
        {
            //AF approach
            //control address
            FillRegularCommand(0x58, 0x01);
        }

        #region Private methods
        /// <summary>
        /// Seven-byte frame with command 0x53 and a single ASCII direction code; returns a copy of
        /// those 7 bytes.
        /// </summary>
        private byte[] FillPanTiltStartStop(byte[] speeds)
        {
            byte code1;
            DecodeDirection(speeds, out code1);

            FillAddress();
            data[3] = 1;
            data[4] = 0x53;
            data[5] = code1;
            data[6] = EndMark;

            length = 7;

            byte[] cmd = new byte[this.length];
            Array.Copy(this.data, cmd, length);
            return cmd;
        }

        /// <summary>
        /// East maps to 1, West 2, North 3 and South 4. A diagonal keeps the pan code when
        /// speeds[1] &gt;= speeds[2], otherwise the tilt code. NorthEast with pan 40 and tilt 20
        /// gives 1, and with pan 10 and tilt 20 gives 3; the result is then shifted to an ASCII
        /// digit.
        /// </summary>
        private void DecodeDirection(byte[] speeds, out byte code1)
        {
            code1 = 0;
            switch ((Direction)speeds[0])
            {
                case (Direction.East):
                    code1 = 1;
                    break;
                case (Direction.West):
                    code1 = 2;
                    break;
                case (Direction.North):
                    code1 = 3;
                    break;
                case (Direction.South):
                    code1 = 4;
                    break;
                case (Direction.NorthEast):
                    code1 = (speeds[1] >= speeds[2]) ? (byte)1 : (byte)3;
                    break;
                case (Direction.NorthWest):
                    code1 = (speeds[1] >= speeds[2]) ? (byte)2 : (byte)3;
                    break;
                case (Direction.SouthEast):
                    code1 = (speeds[1] >= speeds[2]) ? (byte)1 : (byte)4;
                    break;
                case (Direction.SouthWest):
                    code1 = (speeds[1] >= speeds[2]) ? (byte)2 : (byte)4;
                    break;
                default:
                    break;
            }
            // general query 'returns 48'
            code1 += 48;

        }

        private byte[] FillRegularCommand(byte command, byte parameter)
        {
            FillAddress();
            data[3] = 1;
            data[4] = command;
            data[5] = (byte)(48 + parameter);
            data[6] = EndMark;

            length = 7;

            byte[] cmd = new byte[this.length];
            Array.Copy(this.data, cmd, length);
            return cmd;
        }

        /// <summary>
        /// The short parameter is split into its high part in byte 5 and its low byte in byte 6,
        /// each offset by 48.
        /// </summary>
        private byte[] FillSystemCommand(byte command, short parameter)
        {
            FillAddress();
            data[3] = 1;
            data[4] = command;
            data[5] = (byte)(48 + (parameter >> 8));
            data[6] = (byte)(48 + (parameter & 0xFF));
            data[7] = EndMark;

            length = 8;

            byte[] cmd = new byte[this.length];
            Array.Copy(this.data, cmd, length);
            return cmd;
        }

        private byte[] FillGotoPreset(byte command, short parameter)
        {
            FillAddress();
            data[3] = 1;
            data[4] = command;
            data[5] = (byte)(48 + (parameter >> 8));
            data[6] = (byte)(48 + (parameter & 0xFF));
            data[7] = 49;     // speed(x, 1<=x<=15), set to 1
            data[8] = 48;     // action(x, 0<=x<=3), default to 0
            data[9] = EndMark;

            // Ten bytes: header, two address bytes, the 1 flag, the command, two preset bytes,
            // speed, action and the end mark.
            length = 10;

            byte[] cmd = new byte[this.length];
            Array.Copy(this.data, cmd, length);
            return cmd;
        }

        private byte[] FillAdvancedCommand(byte command, int value)
        {
            //the parameter value MUST be from 000h to FFFh
            char[] tmpStr = string.Format("{0:X3}", value).ToCharArray();

            FillAddress();
            data[3] = 1;
            data[4] = command;
            data[5] = (byte)tmpStr[0];
            data[6] = (byte)tmpStr[1];
            data[7] = (byte)tmpStr[2];
            data[8] = EndMark;

            length = 9;

            byte[] cmd = new byte[this.length];
            Array.Copy(this.data, cmd, length);
            return cmd;
        }

        //header (0xff) + addr ('0', hex number) + addr ('0', hex number)
        private void FillAddress()
        {
            data[0] = Header;
            // Both address characters are fixed at '0', so the Address property does not affect
            // frames from this class.
            data[1] = 48;
            data[2] = 48;
        }
        #endregion
    }
}
