/*
 * Translates pan, tilt, zoom, focus, iris, preset and aux requests into Bosch frames. Each frame
 * is written into the inherited data buffer, and length is set to the number of bytes to send.
 * There are two frame shapes: an 8-byte move frame (0x87, command 0x05) for motion, focus, iris
 * and stop, and a 7-byte preset/aux frame (0x86, command 0x07). FillMoveCommand and
 * FillPresetAUXCommand write the header, and AssignAddress puts the address in bytes 1 and 2. Each
 * frame ends with a byte from PtzHelper.AddSum, called with start 0, the frame length minus one
 * and 0x7f. The buffer is reused, so a later call overwrites the previous frame.
 */
using System;

namespace ALDEREL.PTZ.Core
{
    [System.ComponentModel.DisplayName("Bosch")]
    class ProtocolBosch : ProtocolBase
    {
        /// <summary>
        /// Length of the move frame; the checksum goes at index PTZMoveLength - 1, which is byte 7.
        /// </summary>
        const int PTZMoveLength = 8;
        const byte PTZMoveCommand = 0x05;
        /// <summary>
        /// Top of the 0-7 zoom speed range that FreeMove scales the zoom percentage into.
        /// </summary>
        const byte MaxZoomSpeed = 0x07;

        const int PTZPresetAUXLength = 7;
        const byte PTZPresetAUXCommand = 0x07;

        /// <summary>
        /// Sizes the shared buffer; 8 bytes holds both the 8-byte move frame and the 7-byte
        /// preset/aux frame.
        /// </summary>
        const int ProtocolLength = 8;

        const string unsupportedInfo = @"Bosch protocol doesn't support this operation. ";

        public ProtocolBosch()
        {
            Capabilities[PtzCapability.VariableSpeedZoom] = true;
            Capabilities[PtzCapability.Aux] = true;
            // Aux indices go out as index + 1, split over two bytes by FillPresetAUXCommand.
            AuxCount = 1024;

            data = new byte[ProtocolLength];
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    // Passing index - 1 cancels the + 1 added in FillPresetAUXCommand, so preset 5
                    // is sent as 5.
                    FillPresetAUXCommand(0x04, index - 1);
                    break;
                case PresetSubFunction.Go:
                    FillPresetAUXCommand(0x05, index - 1);
                    break; 
                case PresetSubFunction.Clear:
                    // Clear throws before touching the buffer, so data and length keep the
                    // previous frame.
                    throw new UnsupportedException(unsupportedInfo);
                default:
                    break;
            }
        }

        protected override void Focus(FocusSubFunction subFunc)
        {
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    throw new UnsupportedException("Bosch doesn't support auto/manual focus command");
                case FocusSubFunction.Far:
                    FillMoveCommand();
                    // Focus far sets only bit 0x01 of byte 5; bytes 4 and 6 are zeroed so no speed
                    // or direction bits ride along.
                    data[4] = 0x00;
                    data[5] = 0x01;
                    data[6] = 0x00;
                    data[7] = PtzHelper.AddSum(data, 0, PTZMoveLength - 1, 0x7f);
                    break;
                case FocusSubFunction.Near:
                    FillMoveCommand();
                    data[4] = 0x00;
                    data[5] = 0x00;
                    // Focus near is carried in byte 6 (0x40), the same byte that holds the
                    // direction bits in FreeMove.
                    data[6] = 0x40;
                    data[7] = PtzHelper.AddSum(data, 0, PTZMoveLength - 1, 0x7f);
                    break;
                case FocusSubFunction.Stop:
                    // Stop reuses StopAction, which zeroes bytes 4-6, so stopping focus also sends
                    // zero for every other motion field.
                    StopAction();
                    break;
                default:
                    break;
            }
        }

        protected override void Iris(IrisSubFunction subFunc)
        {
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                case IrisSubFunction.Manual:
                    throw new UnsupportedException("Bosch doesn't support auto/manual iris command");
                case IrisSubFunction.Open:
                    FillMoveCommand();
                    data[4] = 0x00;
                    // Iris open uses bit 0x04 of byte 5 and close uses bit 0x02.
                    data[5] = 0x04;
                    data[6] = 0x00;
                    data[7] = PtzHelper.AddSum(data, 0, PTZMoveLength - 1, 0x7f);
                    break;
                case IrisSubFunction.Close:
                    FillMoveCommand();
                    data[4] = 0x00;
                    data[5] = 0x02;
                    data[6] = 0x00;
                    data[7] = PtzHelper.AddSum(data, 0, PTZMoveLength - 1, 0x7f);
                    break;
                case IrisSubFunction.Stop:
                    StopAction();
                    break;
                default:
                    break;
            }
        }

        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem freeMove = new FreeMoveItem(coordinates);
            // Pan and tilt speeds are scaled to 4 bits, so PanSpeed 63 gives 15. ZoomSpeed 50
            // gives 50 * 7 / 100 = 3.
            int panSpeed = freeMove.PanSpeed / 4;//0-15
            int tiltSpeed = freeMove.TiltSpeed / 4;//0-15
            int zoomSpeed = freeMove.ZoomSpeed * MaxZoomSpeed / 100;//0-7
            FillMoveCommand();
            // Byte 4 packs zoom speed in the high nibble and tilt speed in the low one: zoom 3 and
            // tilt 10 give 0x3A. Byte 5 holds pan speed shifted left by 3, so pan 15 gives 0x78.
            data[4] = (byte)(((byte)zoomSpeed << 4) | tiltSpeed);
            data[5] = (byte)(panSpeed << 3);
            // Pan/tilt codes use bits 0x01-0x08 and zoom codes use 0x10/0x20, so OR-ing them never
            // mixes bits; NorthEast with ZoomIn gives 0x09 | 0x20 = 0x29.
            data[6] = (byte)(FindDirection(freeMove.PanTiltWay) | FindDirection(freeMove.ZoomWay));
            data[7] = PtzHelper.AddSum(data, 0, PTZMoveLength - 1, 0x7f);
        }

        protected override void StopAction()
        {
            FillMoveCommand();
            data[4] = 0x00;
            data[5] = 0x00;
            data[6] = 0x00;
            data[7] = PtzHelper.AddSum(data, 0, PTZMoveLength - 1, 0x7f);
        }

        protected override void AUX(AuxSubFunction subFunc, int index)
        {
            base.AUX(subFunc, index);
            switch (subFunc)
            {
                case AuxSubFunction.On:
                    // Unlike Preset, the aux index is passed unchanged, so aux 0 goes out as 1.
                    FillPresetAUXCommand(0x01, index);
                    break;
                case AuxSubFunction.Off:
                    FillPresetAUXCommand(0x02, index);
                    break;
                default:
                    break;
            }
        }

        #region Private methods

        /// <summary>
        /// Diagonal codes are the OR of the two cardinal bits (NorthEast 0x09 = North 0x08 | East
        /// 0x01). Any unlisted value, such as Invalid, returns 0 and adds no bits.
        /// </summary>
        private byte FindDirection(Direction direction)
        {
            byte code;
            code = 0;
            switch (direction)
            {
                case Direction.East:
                    code = 0x01;
                    break;
                case Direction.West:
                    code = 0x02;
                    break;
                case Direction.South:
                    code = 0x04;
                    break;
                case Direction.North:
                    code = 0x08;
                    break;
                case Direction.NorthEast:
                    code = 0x09;
                    break;
                case Direction.NorthWest:
                    code = 0x0A;
                    break;
                case Direction.SouthEast:
                    code = 0x05;
                    break;
                case Direction.SouthWest:
                    code = 0x06;
                    break;
                case Direction.ZoomIn:
                    code = 0x20;
                    break;
                case Direction.ZoomOut:
                    code = 0x10;
                    break;
                default:
                    break;
            }

            return code;
        }

        private void FillMoveCommand()
        {
            // Sets length and bytes 0-3 only; callers fill bytes 4-6 and the checksum in byte 7.
            length = PTZMoveLength;

            data[0] = 0x87;
            AssignAddress();
            data[3] = PTZMoveCommand;
        }

        private void FillPresetAUXCommand(int opcode, int value)
        {
            length = PTZPresetAUXLength;

            data[0] = 0x86;
            AssignAddress();
            data[3] = PTZPresetAUXCommand;
            // value + 1 is split into 7-bit parts: the bits above 7 go to the high nibble of byte
            // 4 beside the opcode, and the low 7 bits go to byte 5. Aux index 200 gives 201, so
            // byte 4 = 0x10 | opcode and byte 5 = 0x49.
            data[4] = (byte)((((value + 1) >> 7) << 4) | (opcode));
            data[5] = (byte)((value + 1) & 0x7f);
            // The checksum goes in byte 6, the last byte of the 7-byte frame.
            data[6] = PtzHelper.AddSum(data, 0, PTZPresetAUXLength - 1, 0x7f);
        }

        private void AssignAddress()
        {
            // The address is 1-based; address 0 gives -1 and throws before any byte is written.
            int deviceId = address - 1;
            if (deviceId < 0)
            {
                throw new Exception("Invalid address.");
            }

            // deviceId is split into two 7-bit bytes: address 200 gives 199, so byte 1 = 1 and
            // byte 2 = 71.
            byte byte1 = (byte)((deviceId >> 7) & 0x7F);
            byte byte2 = (byte)(deviceId & 0x7F);
            data[1] = byte1;
            data[2] = byte2;
        }

        #endregion
    }
}
