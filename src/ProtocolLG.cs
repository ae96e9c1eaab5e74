/*
 * Builds 8-byte LG-MULTIX frames in the inherited data buffer: a header of 0xE5, 0x01 and the
 * camera address, four command bytes at 3–6, and an additive checksum at 7. Every command method
 * calls FillCommand first and SetCheckNum last, so the checksum covers the finished frame. The
 * length is set once in the constructor and never changed, so no request builds an empty send;
 * auto and manual focus or iris throw UnsupportedException instead. FreeMove combines a pan-tilt
 * code and a zoom code in byte 4 and scales the speeds into bytes 5 and 6.
 */
using System;
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// LG protocol implementation.
    /// </summary>
    [DisplayName("LG-MULTIX")]
    class ProtocolLG : ProtocolBase
    {
        #region Constants
        /// <summary>
        /// Protocol length (fixed length).
        /// </summary>
        private const int ProtocolLength = 8;

        /// <summary>
        /// Pan-tilt codes use the upper nibble of byte 4, and each diagonal is the OR of its two
        /// axes, e.g. NorthWest 0xA0 = North 0x20 | West 0x80.
        /// </summary>
        private const byte NorthCode = 0x20;
        private const byte SouthCode = 0x10;
        private const byte WestCode = 0x80;
        private const byte EastCode = 0x40;
        private const byte NorthWestCode = 0xA0;
        private const byte NorthEastCode = 0x60;
        private const byte SouthWestCode = 0x90;
        private const byte SouthEastCode = 0x50;
        private const string unsupportedInfo = "LG-MULTIX protocol doesn't support this operation. ";
        #endregion

        #region Construction
        public ProtocolLG()
        {
            this.Capabilities[PtzCapability.ClearPreset] = true;
            // The buffer is exactly one frame long, which SetCheckNum relies on to place the
            // checksum at index 7.
            this.data = new byte[ProtocolLength];
            this.length = ProtocolLength;
        }
        #endregion

        #region StopAction
        protected override void StopAction()
        {
            // Stop is a frame with all four command bytes zero.
            FillCommand();
            this.data[3] = 0x00;
            this.data[4] = 0x00;
            this.data[5] = 0x00;
            this.data[6] = 0x00;
            SetCheckNum();
        }
        #endregion

        #region Preset
        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            FillCommand();
            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    // Byte 3 selects the preset action (0xA1 set, 0xA4 go, 0xA2 clear) and byte 4
                    // holds the index; only Set puts 0x40 in byte 5.
                    this.data[3] = 0xA1;
                    this.data[4] = index;
                    this.data[5] = 0x40;
                    break;
                case PresetSubFunction.Go:
                    this.data[3] = 0xA4;
                    this.data[4] = index;
                    this.data[5] = 0x00;
                    break;
                case PresetSubFunction.Clear:
                    this.data[3] = 0xA2;
                    this.data[4] = index;
                    this.data[5] = 0x00;
                    break;
            }
            // Byte 6 is 0x80 for every preset action.
            this.data[6] = 0x80;
            SetCheckNum();
        }
        #endregion

        #region Focus
        protected override void Focus(FocusSubFunction subFunc)
        {
            // FillCommand runs before the switch, so the Auto and Manual cases throw after header
            // bytes 0–2 have been rewritten, while bytes 3–7 keep the previous frame.
            FillCommand();
            this.data[3] = 0x00;
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    throw new UnsupportedException("LG doesn't support auto/manual focus command");
                case FocusSubFunction.Far:
                    // Focus uses byte 4 (0x01 far, 0x02 near), while iris uses byte 3, so the two
                    // are separate fields.
                    this.data[4] = 0x01;
                    break;
                case FocusSubFunction.Near:
                    this.data[4] = 0x02;
                    break;
                case FocusSubFunction.Stop:
                    this.data[4] = 0x00;
                    break;
            }
            this.data[5] = this.data[6] = 0x00;
            SetCheckNum();
        }
        #endregion

        #region Iris
        protected override void Iris(IrisSubFunction subFunc)
        {
            FillCommand();
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                case IrisSubFunction.Manual:
                    throw new UnsupportedException("LG doesn't support auto/manual iris command");
                case IrisSubFunction.Open:
                    // Iris open and close are bits in byte 3, and byte 4 is cleared below so no
                    // focus bit remains from an earlier frame.
                    this.data[3] = 0x04;
                    break;
                case IrisSubFunction.Close:
                    this.data[3] = 0x02;
                    break;
                case IrisSubFunction.Stop:
                    this.data[3] = 0x00;
                    break;
            }
            this.data[4] = 0x00;
            this.data[5] = this.data[6] = 0x00;
            SetCheckNum();
        }
        #endregion

        #region FreeMove
        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem item = new FreeMoveItem(coordinates);

            FillCommand();

            this.data[3] = 0x00;
            // FindDirection and FindZoom use separate bits (upper nibble for pan-tilt, 0x08 and
            // 0x04 for zoom), so ORing keeps both, e.g. SouthEast 0x50 with ZoomOut 0x04 gives
            // 0x54.
            this.data[4] = FindDirection(item.PanTiltWay);
            this.data[4] |= FindZoom(item.ZoomWay);
            // Speeds are scaled by 0x7F/64 with truncating integer division, e.g. 63 gives 8001/64
            // = 125 and 32 gives 63.
            this.data[5] = (byte)((item.PanSpeed * 0x7F) / 64);
            this.data[6] = (byte)((item.TiltSpeed * 0x7F) / 64);

            SetCheckNum();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns 0x08 for zoom in, 0x04 for zoom out, and 0x00 for anything else, without
        /// throwing.
        /// </summary>
        private byte FindZoom(Direction direction)
        {
            byte dir = 0x00;
            switch (direction)
            {
                case Direction.Invalid:
                    break;
                case Direction.ZoomIn:
                    dir = 0x08;
                    break;
                case Direction.ZoomOut:
                    dir = 0x04;
                    break;
            }
            return dir;
        }

        /// <summary>
        /// Unlike FindZoom, any value other than Invalid and the eight compass points throws, so a
        /// zoom value passed as the pan-tilt way fails here.
        /// </summary>
        private byte FindDirection(Direction direction)
        {
            byte dir = 0x00;
            switch (direction)
            {
                case Direction.Invalid:
                    break;
                case Direction.East:
                    dir = EastCode;
                    break;
                case Direction.West:
                    dir = WestCode;
                    break;
                case Direction.South:
                    dir = SouthCode;
                    break;
                case Direction.North:
                    dir = NorthCode;
                    break;
                case Direction.SouthWest:
                    dir = SouthWestCode;
                    break;
                case Direction.SouthEast:
                    dir = SouthEastCode;
                    break;
                case Direction.NorthWest:
                    dir = NorthWestCode;
                    break;
                case Direction.NorthEast:
                    dir = NorthEastCode;
                    break;
                default:
                    throw new Exception("Invalid direction code. ");
            }
            return dir;
        }

        private void FillCommand()
        {
            this.data[0] = 0xE5;
            this.data[1] = 0x01;
            this.data[2] = this.address;
        }

        private void SetCheckNum()
        {
            // Sums bytes 0–6 through PtzHelper.AddSum with 0xFF as the last argument and stores
            // the result in the final byte.
            this.data[7] = PtzHelper.AddSum(this.data, 0, this.data.Length - 1, 0xFF);
        }
        #endregion
    }
}
