/*
 * Builds 7-byte LiLin 2 frames in the inherited data buffer: 0xE0 and the camera address as
 * header, command bytes 2–5, and a checksum in the last byte from PtzHelper.AddSum starting at
 * index 1. FillCommand writes the header and resets length to 7; each method then fills bytes 2–5,
 * and SetCheckNum finishes the frame. The Focus and Iris Stop cases delegate to StopAction. Manual
 * focus, Manual iris and the menu cursor cases set length to 0 and build nothing, and the next
 * FillCommand restores the length. Every preset action, storing included, is a single frame.
 */
using System;
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// LiLin V2 protocol implementation.
    /// </summary>
    [DisplayName("Merit LiLin 2")]
    class ProtocolLiLin2 : ProtocolBase
    {
        #region Constants
        /// <summary>
        /// Protocol length (fixed length).
        /// </summary>
        private const int ProtocolLength = 7;
        private const int DefaultZoomSpeed = 8;

        private const byte NorthCode = 0x20;
        private const byte SouthCode = 0x10;
        private const byte WestCode = 0x80;
        private const byte EastCode = 0x40;
        private const byte NorthWestCode = 0xA0;
        private const byte NorthEastCode = 0x60;
        private const byte SouthWestCode = 0x90;
        private const byte SouthEastCode = 0x50;
        private const string unsupportedInfo = "LiLin2 protocol doesn't support this operation. ";
        #endregion

        #region Construction
        public ProtocolLiLin2()
        {
            this.Capabilities[PtzCapability.Aux] = true;
            this.Capabilities[PtzCapability.VariableSpeedZoom] = true;
            this.Capabilities[PtzCapability.AutoFocus] = true;
            this.Capabilities[PtzCapability.AutoIris] = true;
            this.Capabilities[PtzCapability.ClearPreset] = true;
            this.Capabilities[PtzCapability.MenuOpeartion] = true;
            // Two aux outputs; AUX adds one to the index, so indexes 0 and 1 go out as 1 and 2.
            AuxCount = 2;
            // The buffer holds exactly one frame, so SetCheckNum's data.Length - 1 is always index
            // 6.
            this.data = new byte[ProtocolLength];
            this.length = ProtocolLength;
        }
        #endregion

        #region AUX
        protected override void AUX(AuxSubFunction subFunc, int index)
        {
            base.AUX(subFunc, index);//call the base class method before sending
            // The number sent is one higher than the index received, e.g. index 0 is sent as 1 in
            // byte 5.
            index++;
            FillCommand();
            switch (subFunc)
            {
                // Byte 3 is 0x0D for on and 0x0E for off.
                case AuxSubFunction.On:
                    this.data[2] = 0x00;
                    this.data[3] = 0x0D;
                    this.data[4] = 0x00;
                    this.data[5] = (byte)index;
                    break;
                case AuxSubFunction.Off:
                    this.data[2] = 0x00;
                    this.data[3] = 0x0E;
                    this.data[4] = 0x00;
                    this.data[5] = (byte)index;
                    break;
            }
            SetCheckNum();
        }
        #endregion

        #region StopAction
        protected override void StopAction()
        {
            FillCommand();
            this.data[2] = 0x00;
            this.data[3] = 0x00;
            this.data[4] = 0x00;
            // Stop is 00 00 00 FF in bytes 2–5.
            this.data[5] = 0xFF;
            SetCheckNum();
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
                    // Menu open puts 0x1A in byte 3, and close puts 0x1B.
                    this.data[2] = 0x00;
                    this.data[3] = 0x1A;
                    this.data[4] = 0x00;
                    this.data[5] = 0x00;
                    SetCheckNum();
                    break;
                case MenuSubFunction.Close:
                    //leave the menu
                    FillCommand();
                    this.data[2] = 0x00;
                    this.data[3] = 0x1B;
                    this.data[4] = 0x00;
                    this.data[5] = 0x00;
                    SetCheckNum();
                    break;
                case MenuSubFunction.CursorUp:
                case MenuSubFunction.CursorDown:
                case MenuSubFunction.CursorLeft:
                case MenuSubFunction.CursorRight:
                    // No frame for cursor moves; FillCommand is not called, so length stays 0
                    // until the next command.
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
            this.data[2] = 0x00;
            this.data[3] = 0x00;
            // FindDirection has no case for Invalid and would throw, so each axis is looked up
            // only when present; 0x40 flags a pan-tilt move and 0x80 a zoom.
            if (item.PanTiltWay != Direction.Invalid)
                data[3] = (byte)(FindDirection(item.PanTiltWay) | 0x40);
            // Zoom bits are ORed into the same byte, e.g. NorthEast 0x45 with ZoomIn 0x10 | 0x80
            // gives 0xD5.
            if (item.ZoomWay != Direction.Invalid)
                data[3] |= (byte)(FindDirection(item.ZoomWay) | 0x80);
            //pan and tilt speed
            this.data[4] = (byte)(((item.TiltSpeed * 15 / 64) << 4) | (item.PanSpeed * 15 / 64));
            //zoom speed
            this.data[5] = (byte)(item.ZoomSpeed * 15 / 100);
            // Byte 4 packs tilt in the high nibble and pan in the low, each scaled by 15/64. For
            // example, 63 gives 14 and 32 gives 7, so tilt 63 with pan 32 gives 0xE7. Byte 5
            // scales zoom speed by 15/100, so 100 gives 15 and 50 gives 7. The checksum is taken
            // after all four bytes are set.
            SetCheckNum();
        }
        #endregion

        #region Iris
        protected override void Iris(IrisSubFunction subFunc)
        {
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                    FillCommand();
                    this.data[2] = 0x00;
                    // Auto iris puts 0x15 in byte 3, while open and close use byte 2 (0x04 and
                    // 0x08).
                    this.data[3] = 0x15;
                    this.data[4] = 0x00;
                    this.data[5] = 0x00;
                    SetCheckNum();
                    break;
                case IrisSubFunction.Manual:
                    // FillCommand is skipped in this case, so only the length changes and nothing
                    // is sent.
                    length = 0;
                    break;
                case IrisSubFunction.Open:
                    FillCommand();
                    this.data[2] = 0x04;
                    this.data[3] = 0x00;
                    this.data[4] = 0x00;
                    this.data[5] = 0x00;
                    SetCheckNum();
                    break;
                case IrisSubFunction.Close:
                    FillCommand();
                    this.data[2] = 0x08;
                    this.data[3] = 0x00;
                    this.data[4] = 0x00;
                    this.data[5] = 0x00;
                    SetCheckNum();
                    break;
                case IrisSubFunction.Stop:
                    StopAction();
                    break;
            }
        }
        #endregion

        #region Focus
        protected override void Focus(FocusSubFunction subFunc)
        {
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                    FillCommand();
                    this.data[2] = 0x00;
                    // Auto focus puts 0x14 in byte 3, while far and near use byte 2 (0x02 and
                    // 0x01), next to the iris bits 0x04 and 0x08.
                    this.data[3] = 0x14;
                    this.data[4] = 0x00;
                    this.data[5] = 0x00;
                    SetCheckNum();
                    break;
                case FocusSubFunction.Manual:
                    // As with manual iris, no header is written and length 0 means no frame.
                    length = 0;
                    break;
                case FocusSubFunction.Far:
                    FillCommand();
                    this.data[2] = 0x02;
                    this.data[3] = 0x00;
                    this.data[4] = 0x00;
                    this.data[5] = 0x00;
                    SetCheckNum();
                    break;
                case FocusSubFunction.Near:
                    FillCommand();
                    this.data[2] = 0x01;
                    this.data[3] = 0x00;
                    this.data[4] = 0x00;
                    this.data[5] = 0x00;
                    SetCheckNum();
                    break;
                case FocusSubFunction.Stop:
                    StopAction();
                    break;
            }
        }
        #endregion

        #region Preset
        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            // FillCommand runs for every preset action, so the header and length are set before
            // the switch.
            FillCommand();
            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    // Set puts the index in byte 3 and 0x80 in bytes 2, 4 and 5; Go and Clear put
                    // a command in byte 3 (0x04 recall, 0x02 clear) and the index in byte 5.
                    this.data[2] = 0x80;
                    this.data[3] = index;
                    this.data[4] = 0x80;
                    this.data[5] = 0x80;
                    break;
                case PresetSubFunction.Go:
                    this.data[2] = 0x00;
                    this.data[3] = 0x04;
                    this.data[4] = 0x00;
                    this.data[5] = index;
                    break;
                case PresetSubFunction.Clear:
                    this.data[2] = 0x00;
                    this.data[3] = 0x02;
                    this.data[4] = 0x00;
                    this.data[5] = index;
                    break;
            }
            SetCheckNum();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Maps directions to bits: East 0x01, West 0x02, North 0x04, South 0x08, diagonals as ORs,
        /// ZoomIn 0x10, ZoomOut 0x20. There is no Invalid case, so Invalid and any unlisted value
        /// throw, which is why FreeMove checks each axis first.
        /// </summary>
        private byte FindDirection(Direction direction)
        {
            byte dir = 0x00;
            switch (direction)
            {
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
            // 0xE0 is the fixed first byte of every frame; the length is restored to 7 here after
            // any empty case has set it to 0.
            data[0] = 0xE0;
            data[1] = this.address;
            length = ProtocolLength;
        }

        /// <summary>
        /// Sets the checksum.
        /// </summary>
        private void SetCheckNum()
        {
            // The checksum range starts at index 1, so the 0xE0 lead byte is left out of the sum.
            this.data[data.Length - 1] = PtzHelper.AddSum(this.data, 1, this.data.Length - 1, 0xFF);
        }
        #endregion
    }
}
