/*
 * Builds binary frames for an addressed camera. Every frame starts with the camera address and
 * ends with a byte computed by PtzHelper.SubstractSum. Most operations use the three-byte form
 * from Fill3BytesCommand, while menu open and close, high presets and moves use longer forms.
 * FreeMove collects one frame per axis as DelayedCommandItem entries, uses the repeat rate as the
 * delay, and stores the serialized list in data. Unlike the other AD protocols here, stops send an
 * explicit code, and menu operation is enabled as a capability.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("AD RS422/485")]
    class ProtocolADRS422RS485: ProtocolBase
    {
        private const int ProtocolLength = 8;
        private const int RepeatRate = 40;
        private const string unsupportedInfo = "AD RS422/485 protocol doesn't support this operation. ";

        #region Construction
        public ProtocolADRS422RS485()
        {
            capabilities[PtzCapability.MenuOpeartion] = true;
            repeatable = true;
            rate = RepeatRate;
            // Ten times the frame length leaves room for a serialized FreeMove list. With 32-bit
            // fields, two five-byte moves and a three-byte zoom take 8 + 13 + 13 + 11, which is 45
            // bytes.
            data = new byte[ProtocolLength*10];
        }
        #endregion

        #region Operations
        protected override void Iris(IrisSubFunction subFunc)
        {
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                case IrisSubFunction.Manual:
                    throw new UnsupportedException("AD RS232/485 doesn't support auto/manual iris command");
                case IrisSubFunction.Open:
                    Fill3BytesCommand(0x90);
                    break;
                case IrisSubFunction.Close:
                    Fill3BytesCommand(0x91);
                    break;
                case IrisSubFunction.Stop:
                    Fill3BytesCommand(0x92);
                    break;
            }
        }


        protected override void Focus(FocusSubFunction subFunc)
        {
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    throw new UnsupportedException("AD RS232/485 doesn't support auto/manual focus command");
                case FocusSubFunction.Far:
                    Fill3BytesCommand(0x88);//136
                    break;
                case FocusSubFunction.Near:
                    Fill3BytesCommand(0x87);
                    break;
                case FocusSubFunction.Stop:
                    Fill3BytesCommand(0x89);
                    break;
                default:
                    break;
            }
        }

        protected override void Menu(MenuSubFunction subFunc)
        {
            switch (subFunc)
            {
                case MenuSubFunction.Open:
                    data[0] = this.Address;
                    // Menu open and close use a four-byte frame, so length is set before
                    // FillCheckSum, which writes the checksum into data[3].
                    data[1] = 0xCC;
                    data[2] = 0x01;
                    length = 4;
                    FillCheckSum();
                    break;
                case MenuSubFunction.Close:
                    data[0] = this.Address;
                    data[1] = 0xCC;
                    data[2] = 0x02;
                    length = 4;
                    FillCheckSum();
                    break;
                case MenuSubFunction.CursorUp:
                    Fill3BytesCommand(0x84);
                    break;
                case MenuSubFunction.CursorDown:
                    Fill3BytesCommand(0x85);
                    break;
                case MenuSubFunction.CursorLeft:
                    Fill3BytesCommand(0x8A);
                    break;
                case MenuSubFunction.CursorRight:
                    Fill3BytesCommand(0x8B);
                    break;
            }
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            switch (subFunc)
            {
                case PresetSubFunction.Go:
                    // Presets 0 to 7 have single codes in two runs. Go maps 0 to 4 onto 0xB4 to
                    // 0xB8 and 5 to 7 onto 0xBD to 0xBF, while Set maps 0 to 4 onto 0xA8 to 0xAC
                    // and 5 to 7 onto 0xBA to 0xBC. Higher presets use the five-byte preset frame,
                    // with code 2 for Go and 1 for Set.
                    if (index < 8)
                    {
                        byte code;
                        if (index <= 4)
                        {
                            code = (byte)(0xB4 + index);
                        }
                        else
                        {
                            code = (byte)(0xBC + index - 4);
                        }
                        Fill3BytesCommand(code);
                    }
                    else
                    {
                        FillPresetCommand(index, 2);
                    }
                    break;

                case PresetSubFunction.Set:
                    if (index < 8)
                    {
                        byte code;
                        if (index <= 4)
                        {
                            code = (byte)(0xA8 + index);
                        }
                        else
                        {
                            code = (byte)(0xB9 + index - 4);
                        }
                        Fill3BytesCommand(code);
                    }
                    else
                    {
                        FillPresetCommand(index, 1);
                    }
                    break;

                case PresetSubFunction.Clear:
                    throw new UnsupportedException(unsupportedInfo);
            }
        }

        protected override void FreeMove(byte[] coordinates)
        {
            List<DelayedCommandItem> commands = new List<DelayedCommandItem>();
            FreeMoveItem free = new FreeMoveItem(coordinates);
            byte[] command;

            switch (free.PanTiltWay)
            {
                case Direction.East:
                case Direction.West:
                    command = GetMoveCommand(free.PanTiltWay, free.PanSpeed);
                    // Each item's delay is rate, which is 40 as set in the constructor.
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    break;

                case Direction.South:
                case Direction.North:
                    command = GetMoveCommand(free.PanTiltWay, free.TiltSpeed);
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    break;

                case Direction.SouthEast:
                    command = GetMoveCommand(Direction.East, free.PanSpeed);
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    command = GetMoveCommand(Direction.South, free.TiltSpeed);
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    break;

                case Direction.SouthWest:
                    command = GetMoveCommand(Direction.West, free.PanSpeed);
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    command = GetMoveCommand(Direction.South, free.TiltSpeed);
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    break;

                case Direction.NorthEast:
                    command = GetMoveCommand(Direction.East, free.PanSpeed);
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    command = GetMoveCommand(Direction.North, free.TiltSpeed);
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    break;

                case Direction.NorthWest:
                    command = GetMoveCommand(Direction.West, free.PanSpeed);
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    command = GetMoveCommand(Direction.North, free.TiltSpeed);
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    break;
            }

            switch (free.ZoomWay)
            {
                case Direction.ZoomIn:
                case Direction.ZoomOut:
                    command = GetMoveCommand(free.ZoomWay, free.ZoomSpeed);
                    commands.Add(new DelayedCommandItem(rate, command, command.Length));
                    break;
            }

            // If neither part is valid the list is empty, so a stop frame is sent instead of a
            // serialized list.
            if (free.PanTiltWay != Direction.Invalid || free.ZoomWay != Direction.Invalid)
            {
                command = DelayedCommandSerializer.Serialize(commands);
                Array.Copy(command, data, command.Length);
                this.length = command.Length;
            }
            else
            {
                StopAction();
            }
        }

        protected override void StopAction()
        {
            Fill3BytesCommand(0x93);
        }

        /// <summary>
        /// Zoom frames are built through Fill3BytesCommand, which writes into data, and are copied
        /// out at once; FreeMove overwrites data afterwards with the serialized list. Pan and tilt
        /// frames are five bytes: address, 0xC0, a direction code, speed and checksum.
        /// </summary>
        private byte[] GetMoveCommand(Direction d, int speed)
        {
            if (d == Direction.Invalid)
            {
                return null;
            }
            else
            {
                byte[] result;
                if (d == Direction.ZoomIn)
                {
                    Fill3BytesCommand(0x8A);
                    result = new byte[3];
                    Array.Copy(data, result, 3);

                    return result;
                }
                else if (d == Direction.ZoomOut)
                {
                    Fill3BytesCommand(0x8B);
                    result = new byte[3];
                    Array.Copy(data, result, 3);

                    return result;
                }
                else
                {
                    result = new byte[5];
                    // Scales a speed of 0 to 63 onto 1 to 100. For example, 0 gives 1, 32 gives 1
                    // + 3168 / 63, which is 51, and 63 gives 100.
                    speed = 1 + (speed * 99 / 63);

                    result[0] = this.Address;
                    result[1] = 0xc0;
                    switch (d)
                    {
                        case Direction.East:
                            result[2] = 0x80 + 0x02;
                            break;

                        case Direction.West:
                            result[2] = 0x80 + 0x01;
                            break;

                        case Direction.North:
                            result[2] = 0x80 + 0x04;
                            break;

                        case Direction.South:
                            result[2] = 0x80 + 0x05;
                            break;
                        default:
                            throw new UnsupportedException("Unsupported direction code. ");
                    }
                    result[3] = (byte)speed;

                    result[4] = PtzHelper.SubstractSum(result, 0, 4, 0xFF);
                    return result;
                }
            }
        }

        /// <summary>
        /// Builds a five-byte frame: address, 0xC7, the preset code (1 to set, 2 to go), the index,
        /// then the checksum.
        /// </summary>
        private void FillPresetCommand(byte index, byte presetCode)
        {
            data[0] = Address;
            data[1] = 0xc7;
            data[2] = presetCode;
            data[3] = index;
            length = 5;
            FillCheckSum();
        }

        /// <summary>
        /// Builds a three-byte frame: address, command code, checksum. It is used for iris, focus,
        /// cursor, low presets, zoom and stop.
        /// </summary>
        private void Fill3BytesCommand(byte commandCode)
        {
            data[0] = Address;
            data[1] = commandCode;
            length = 3;
            FillCheckSum();
        }

        /// <summary>
        /// length must already be set. SubstractSum is called with 0 and length - 1, and its result
        /// goes into the last byte, data[length - 1].
        /// </summary>
        private void FillCheckSum()
        {
            data[length - 1] = PtzHelper.SubstractSum(data, 0, length-1, 0xFF);
        }
        #endregion
    }
}
