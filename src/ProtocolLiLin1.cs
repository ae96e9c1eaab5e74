/*
 * Builds 3-byte LiLin 1 frames with no checksum. Byte 0 is the camera address, plus 0x40 for a
 * preset recall or plus 0x80 for the last step of storing a preset, and bytes 1 and 2 carry the
 * command. FillCommand() writes the address and resets length to 3, and every single frame is
 * built after it, because Manual focus, Manual iris and the menu cursor cases set length to 0 to
 * send nothing. Storing a preset is a sequence of eight frames gathered as DelayedCommandItem
 * entries. That sequence is serialized and copied over the 256-byte buffer, and length takes its
 * size. Clearing a preset throws UnsupportedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("Merit LiLin 1")]
    class ProtocolLiLin1 : ProtocolBase
    {
        #region Constants
        /// <summary>
        /// Protocol length (fixed length).
        /// </summary>
        private const int ProtocolLength = 3;
        private const int DefaultZoomSpeed = 8;

        private const byte NorthCode = 0x20;
        private const byte SouthCode = 0x10;
        private const byte WestCode = 0x80;
        private const byte EastCode = 0x40;
        private const byte NorthWestCode = 0xA0;
        private const byte NorthEastCode = 0x60;
        private const byte SouthWestCode = 0x90;
        private const byte SouthEastCode = 0x50;
        private const string unsupportedInfo = "LiLin1 protocol doesn't support this operation.";
        #endregion

        #region Construction
        public ProtocolLiLin1()
        {
            this.Capabilities[PtzCapability.ClearPreset] = false;
            this.Capabilities[PtzCapability.AutoFocus] = true;
            this.Capabilities[PtzCapability.AutoIris] = true;
            // 256 bytes, so the serialized eight-frame preset sequence can be copied over it; a
            // longer result would make Array.Copy throw.
            this.data = new byte[256];
            this.length = ProtocolLength;
        }
        #endregion

        #region StopAction
        protected override void StopAction()
        {
            // Stop is address, 0x00, 0xFF; the Focus and Iris Stop cases send the same bytes.
            FillCommand();
            this.data[1] = 0x00;
            this.data[2] = 0xFF;
        }
        #endregion

        #region Menu
        protected override void Menu(MenuSubFunction subFunc)
        {
            switch (subFunc)
            {
                case MenuSubFunction.Open:
                    //open the menu
                    FillCommand();
                    // Menu open is 00 06 and close is 00 03; the cursor moves have no frame.
                    this.data[1] = 0x00;
                    this.data[2] = 0x06;
                    break;
                case MenuSubFunction.Close:
                    //leave the menu
                    FillCommand();
                    this.data[1] = 0x00;
                    this.data[2] = 0x03;
                    break;
                case MenuSubFunction.CursorUp:
                case MenuSubFunction.CursorDown:
                case MenuSubFunction.CursorLeft:
                case MenuSubFunction.CursorRight:
                    // Length 0 sends nothing; these cases skip FillCommand, so the next command
                    // that calls it restores length 3.
                    length = 0;
                    break;
            }
        }
        #endregion

        #region FreeMove
        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem item = new FreeMoveItem(coordinates);

            FillCommand();

            // Byte 1 combines pan-tilt and zoom bits: East 0x01, West 0x02, North 0x04, South
            // 0x08, ZoomIn 0x10, ZoomOut 0x20, e.g. NorthEast with ZoomOut gives 0x25.
            this.data[1] = (byte)(FindDirection(item.PanTiltWay) | FindDirection(item.ZoomWay));
            //pan and tilt speed; LiLinV1 has only 8 speed levels (Min:0x00, Max:0x07)
            byte panSpeed = (byte)(coordinates[1] * 7 / 63);
            byte tiltSpeed = (byte)(coordinates[2] * 7 / 63);
            // Byte 2 sets bit 7, puts the tilt level in bits 3–5 and the pan level in bits 0–2.
            // For example, pan 63 gives 7 and tilt 32 gives 224/63 = 3, so the byte is 0x80 | 0x18
            // | 0x07 = 0x9F. Inputs above 71 give levels of 8 or more, which spill into the next
            // field.
            this.data[2] = (byte)(0x80 | (tiltSpeed << 3) | (panSpeed));
        }
        #endregion

        #region Focus
        protected override void Focus(FocusSubFunction subFunc)
        {
            FillCommand();
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                    this.data[1] = 0x00;        // 01 00 D5
                    this.data[2] = 0xD5;
                    break;
                case FocusSubFunction.Manual:
                    // Overrides the length 3 that FillCommand set just before the switch, so
                    // nothing is sent.
                    length = 0;
                    break;
                case FocusSubFunction.Far:
                    // Far is 40 FF and Near is 80 FF, with byte 2 at 0xFF as in the Stop frame.
                    this.data[1] = 0x40;
                    this.data[2] = 0xFF;
                    break;
                case FocusSubFunction.Near:
                    this.data[1] = 0x80;
                    this.data[2] = 0xFF;
                    break;
                case FocusSubFunction.Stop:
                    this.data[1] = 0x00;
                    this.data[2] = 0xFF;
                    break;
            }
        }
        #endregion

        #region Iris
        protected override void Iris(IrisSubFunction subFunc)
        {
            FillCommand();
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                    this.data[1] = 0x00;        // 01 00 D4
                    this.data[2] = 0xD4;
                    break;
                case IrisSubFunction.Manual:
                    // Same as Manual focus: the length set by FillCommand is dropped to 0 and no
                    // frame is sent.
                    length = 0;
                    break;
                case IrisSubFunction.Open:
                    // Unlike focus, the iris command sits in byte 2 with byte 1 zero: open is 00
                    // 00 and close is 00 01.
                    this.data[1] = 0x00;
                    this.data[2] = 0x00;
                    break;
                case IrisSubFunction.Close:
                    this.data[1] = 0x00;
                    this.data[2] = 0x01;
                    break;
                case IrisSubFunction.Stop:
                    this.data[1] = 0x00;
                    this.data[2] = 0xFF;
                    break;
            }
        }
        #endregion

        #region Preset
        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            
            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    List<DelayedCommandItem> cmd = new List<DelayedCommandItem>();
                    // Set begins by building a recall frame through the Go case, which also calls
                    // FillCommand() and so sets length to 3 before the sequence starts.
                    Preset(PresetSubFunction.Go, index);
                    // Each item takes ProtocolLength explicitly, because the three-argument
                    // FillCommand writes bytes only and leaves length alone.
                    cmd.Add(new DelayedCommandItem(10, this.data, ProtocolLength));

                    // Here address is the inherited field, passed to the FillCommand parameter of
                    // the same name.
                    FillCommand(address, 0x01, 0x83);
                    cmd.Add(new DelayedCommandItem(10, this.data, ProtocolLength));

                    FillCommand(address, 0x04, 0x98);                               //step size
                    cmd.Add(new DelayedCommandItem(10, this.data, ProtocolLength));

                    FillCommand(address, 0x10, 0xFF);                               //left limit
                    cmd.Add(new DelayedCommandItem(10, this.data, ProtocolLength));

                    FillCommand(address, 0x20, 0xFF);                               //right limit
                    cmd.Add(new DelayedCommandItem(10, this.data, ProtocolLength));

                    FillCommand(address, 0x00, 0xD4);                               //auto iris
                    cmd.Add(new DelayedCommandItem(10, this.data, ProtocolLength));

                    FillCommand(address, 0x00, 0xD5);                               //auto focus
                    cmd.Add(new DelayedCommandItem(10, this.data, ProtocolLength));

                    // The last frame marks its address byte with 0x80, e.g. address 1 becomes
                    // 0x81.
                    FillCommand((byte)(0x80 + address), 0x03, 0x64);                //enter

                    cmd.Add(new DelayedCommandItem(10, this.data, ProtocolLength));
                    // The serialized sequence overwrites data, and length takes its size.
                    byte[] buf = DelayedCommandSerializer.Serialize(cmd);
                    Array.Copy(buf, this.data, buf.Length);
                    this.length = buf.Length;
                    break;

                case PresetSubFunction.Go:
                    FillCommand();
                    // Recall adds 0x40 to the address byte, e.g. address 1 becomes 0x41; byte
                    // arithmetic wraps, so addresses of 0xC0 and above roll past 0xFF.
                    this.data[0] += 0x40;
                    this.data[1] = index;
                    this.data[2] = 0x00;
                    break;
                case PresetSubFunction.Clear:
                    //LiLinV1 does not support Clear
                    throw new UnsupportedException(unsupportedInfo);
            }

            
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Invalid maps to 0x00, so an axis with no movement adds no bits; any value outside the
        /// listed directions throws.
        /// </summary>
        private byte FindDirection(Direction direction)
        {
            byte dir = 0x00;
            switch (direction)
            {
                case Direction.Invalid:
                    dir = 0x00;
                    break;
                case Direction.East:
                    dir = 0x01;
                    break;
                case Direction.West:
                    dir = 0x02;
                    break;
                case Direction.South:
                    dir = 0x08;
                    break;
                case Direction.North:
                    dir = 0x04;
                    break;
                case Direction.SouthWest:
                    dir = 0x0A;
                    break;
                case Direction.SouthEast:
                    dir = 0x09;
                    break;
                case Direction.NorthWest:
                    dir = 0x06;
                    break;
                case Direction.NorthEast:
                    dir = 0x05;
                    break;
                case Direction.ZoomIn:
                    dir = 0x10;
                    break;
                case Direction.ZoomOut:
                    dir = 0x20;
                    break;
                default:
                    throw new Exception("Invalid direction code. ");
            }
            return dir;
        }

        private void FillCommand()
        {
            // Writes only the address and the length, leaving bytes 1 and 2 to the caller.
            data[0] = address;
            length = ProtocolLength;
        }

        /// <summary>
        /// Fills the given command.
        /// </summary>
        /// <param name="address">DIP switch address</param>
        /// <param name="d1">first byte</param>
        /// <param name="d2">second byte</param>
        private void FillCommand(byte address, byte d1, byte d2)
        {
            // The address parameter hides the inherited field, so callers pass it in explicitly,
            // as the preset sequence does with 0x80 + address.
            data[0] = address;
            data[1] = d1;
            data[2] = d2;
        }

        #endregion
    }
}
