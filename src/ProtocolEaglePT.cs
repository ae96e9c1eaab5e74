/*
 * Builds Eagle PT 5-byte frames: 0xff, address, command, parameter, and a checksum of (address +
 * command + parameter) % 128. Preset and Focus write one frame straight into data. FreeMove and
 * StopAction build frames in separate arrays via PackPTZCmd and join them through FillData, with a
 * delay of 50 for each. The fields _pan, _tilt, _zoom and _focus keep the last command code sent
 * on each axis, so later calls can resend that code with parameter 0 as a stop frame. A value of 0
 * means no code is recorded. Once a field is set it keeps its code, so later calls keep adding its
 * stop frame.
 */
using System;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core
{
    [System.ComponentModel.DisplayName("Eagle PT")]
    class ProtocolEaglePT : ProtocolBase
    {
        /// <summary>
        /// Size of one frame; it is also the length set after Preset and Focus.
        /// </summary>
        const int SingleProtocolLength = 5;

        /// <summary>
        /// Last focus code (0x09 near, 0x0A far), reused by focus stop and by FreeMove and
        /// StopAction.
        /// </summary>
        byte _focus = 0x00;
        byte _pan = 0x00;
        byte _tilt = 0x00;
        byte _zoom = 0x00;

        public ProtocolEaglePT()
        {
            // Holds the serialised chains built by FreeMove and StopAction, which have up to four
            // frames.
            data = new byte[256];
            capabilities[PtzCapability.Iris] = false;
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            // Set uses code 0x01, go 0x02 and clear 0x0E, with the preset index as the parameter.
            // Address 1, go and preset 5 give a checksum of (1 + 2 + 5) % 128 = 8.
            FillRegular(data);
            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    data[2] = 0x01;
                    break;
                case PresetSubFunction.Go:
                    data[2] = 0x02;
                    break;
                case PresetSubFunction.Clear:
                    data[2] = 0x0E;
                    break;
                default:
                    break;
            }
            data[3] = index;
            this.FillCheckSum(data);
            this.length = SingleProtocolLength;
        }

        private void FillRegular(byte[] data)
        {
            data[0] = 0xff;
            data[1] = this.address;
        }

        private void FillCheckSum(byte[] data)
        {
            // Byte 0 is left out of the sum; address 100 with command 0x0A and parameter 0x7F
            // gives 237 % 128 = 109.
            data[4] = (byte)((data[1] + data[2] + data[3]) % 128);
        }

        protected override void Focus(FocusSubFunction subFunc)
        {
            FillRegular(this.data);
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    throw new UnsupportedException("Doesn't support auto/manual focus command");
                case FocusSubFunction.Far:
                    data[2] = 0x0A;
                    data[3] = 0x7F;
                    // The code is remembered so Stop, FreeMove and StopAction can send the same
                    // command with parameter 0.
                    _focus = 0x0A;
                    break;
                case FocusSubFunction.Near:
                    data[2] = 0x09;
                    data[3] = 0x7F;
                    _focus = 0x09;
                    break;
                case FocusSubFunction.Stop:
                    // If no far or near has been sent yet, _focus is 0 and the stop frame carries
                    // command 0.
                    data[2] = _focus;
                    data[3] = 0x00;
                    break;
                default:
                    break;
            }
            this.FillCheckSum(data);
            this.length = SingleProtocolLength;
        }

        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem freeMove = new FreeMoveItem(coordinates);
            List<byte[]> commandList = new List<byte[]>();
            #region PT
            // A move along one axis stops the other one if it was driven, e.g. east after
            // north-east stops the tilt.
            switch (freeMove.PanTiltWay)
            {
                case Direction.East:
                    // Speed is passed as a fraction of 64, and PackPTZCmd maps it to 1 + 253 *
                    // speed: PanSpeed 63 gives 250, and 0 gives 1.
                    commandList.Add(PackPTZCmd(0x04, freeMove.PanSpeed / 64f));
                    _pan = 0x04;
                    if (_tilt > 0)
                    {
                        commandList.Add(PackPTZCmd(_tilt, -1f));
                    }
                    break;
                case Direction.West:
                    commandList.Add(PackPTZCmd(0x03, freeMove.PanSpeed / 64f));
                    _pan = 0x03;
                    if (_tilt > 0)
                    {
                        commandList.Add(PackPTZCmd(_tilt, -1f));
                    }
                    break;
                case Direction.South:
                    commandList.Add(PackPTZCmd(0x06, freeMove.TiltSpeed / 64f));
                    _tilt = 0x06;
                    if (_pan > 0)
                    {
                        commandList.Add(PackPTZCmd(_pan, -1f));
                    }
                    break;
                case Direction.North:
                    commandList.Add(PackPTZCmd(0x05, freeMove.TiltSpeed / 64f));
                    _tilt = 0x05;
                    if (_pan > 0)
                    {
                        commandList.Add(PackPTZCmd(_pan, -1f));
                    }
                    break;
                // Diagonals drive both axes and record both codes, so no stop frame is added.
                case Direction.NorthEast:
                    commandList.Add(PackPTZCmd(0x04, freeMove.PanSpeed / 64f));
                    commandList.Add(PackPTZCmd(0x05, freeMove.TiltSpeed / 64f));
                    _pan = 0x04;
                    _tilt = 0x05;
                    break;
                case Direction.NorthWest:
                    commandList.Add(PackPTZCmd(0x03, freeMove.PanSpeed / 64f));
                    commandList.Add(PackPTZCmd(0x05, freeMove.TiltSpeed / 64f));
                    _pan = 0x03;
                    _tilt = 0x05;
                    break;
                case Direction.SouthEast:
                    commandList.Add(PackPTZCmd(0x04, freeMove.PanSpeed / 64f));
                    commandList.Add(PackPTZCmd(0x06, freeMove.TiltSpeed / 64f));
                    _pan = 0x04;
                    _tilt = 0x06;
                    break;
                case Direction.SouthWest:
                    commandList.Add(PackPTZCmd(0x03, freeMove.PanSpeed / 64f));
                    commandList.Add(PackPTZCmd(0x06, freeMove.TiltSpeed / 64f));
                    _pan = 0x03;
                    _tilt = 0x06;
                    break;
                // With no direction, stop frames are sent for whichever axes have a recorded code.
                case Direction.Invalid:
                    if (_pan > 0)
                    {
                        commandList.Add(PackPTZCmd(_pan, -1f));
                    }
                    if (_tilt > 0)
                    {
                        commandList.Add(PackPTZCmd(_tilt, -1f));
                    }
                    break;
                default:
                    break;
            }
            #endregion
            #region Zoom
            switch (freeMove.ZoomWay)
            {
                case Direction.Invalid:
                    if (_zoom > 0)
                    {
                        commandList.Add(PackPTZCmd(_zoom, -1f));
                    }
                    break;
                case Direction.ZoomIn:
                    // Zoom runs at a fixed 0.5, which gives parameter 127.
                    commandList.Add(PackPTZCmd(0x07, 0.5f));
                    _zoom = 0x07;
                    break;
                case Direction.ZoomOut:
                    commandList.Add(PackPTZCmd(0x08, 0.5F));
                    _zoom = 0x08;
                    break;
                default:
                    break;
            }
            #endregion
            // Once any focus drive has been recorded, a focus stop frame is appended on every
            // call.
            if (_focus > 0)
            {
                commandList.Add(PackPTZCmd(_focus, -1f));
            }
            FillData(commandList);
        }

        /// <summary>
        /// Sends a stop frame for each recorded axis in pan, tilt, zoom, focus order; the fields
        /// keep their codes afterwards.
        /// </summary>
        protected override void StopAction()
        {
            List<byte[]> commandList = new List<byte[]>();
            if (_pan > 0)
            {
                commandList.Add(PackPTZCmd(_pan, -1f));
            }
            if (_tilt > 0)
            {
                commandList.Add(PackPTZCmd(_tilt, -1f));
            }
            if (_zoom > 0)
            {
                commandList.Add(PackPTZCmd(_zoom, -1f));
            }
            if (_focus > 0)
            {
                commandList.Add(PackPTZCmd(_focus, -1f));
            }
            FillData(commandList);
        }


        #region Private methods
        /// <summary>
        /// A negative speed means stop and writes parameter 0. Otherwise speed 0-1 maps to 1-254,
        /// with the cast truncating.
        /// </summary>
        private byte[] PackPTZCmd(byte cmd, float speed)
        {
            byte[] package = new byte[SingleProtocolLength];
            FillRegular(package);
            package[2] = cmd;
            if (speed >= 0)
            {
                package[3] = (byte)(1 + 253 * speed);
            }
            else
            {
                package[3] = 0X00;
            }
            FillCheckSum(package);
            return package;
        }

        /// <summary>
        /// Each frame is wrapped with a delay of 50, serialised in list order and copied into data;
        /// length becomes the serialised size.
        /// </summary>
        private void FillData(List<byte[]> commands)
        {
            List<DelayedCommandItem> commandList = new List<DelayedCommandItem>();
            foreach (byte[] command in commands)
            {
                commandList.Add(new DelayedCommandItem(50, command, command.Length));
            }
            byte[] unionCommand = DelayedCommandSerializer.Serialize(commandList);
            Array.Copy(unionCommand, this.data, unionCommand.Length);
            length = unionCommand.Length;
        }
        #endregion
    }
}
