/*
 * Builds Hitachi 11-byte frames in the inherited data buffer: STX at 0, camera address at 1,
 * command bytes 3–8, ETX at 9, and a checksum at 10 from PtzHelper.HitachiSum starting at index 1.
 * The constructor writes the bytes that never change (0, 2 and 9). Each command method rewrites
 * only the address, its command bytes and the checksum, so those fixed bytes must keep their
 * values. Every method first sets length back to 11, because the Auto and Manual focus cases drop
 * it to 0. Stop is built as a FreeMove with zero speeds.
 */
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// Hitachi protocol.
    /// </summary>
    [DisplayName("Hitachi")]
    class ProtocolHitachi : ProtocolBase
    {
        #region Constants
        /// <summary>
        /// Protocol length (fixed length).
        /// </summary>
        private const int ProtocolLength = 11;

        private const byte STX = 0xA0;
        private const byte ETX = 0xAF;

        /// <summary>
        /// Minimum P/T speed.
        /// </summary>
        private const int MinPanTiltSpeed = 0x00;
        /// <summary>
        /// Maximum P/T speed.
        /// </summary>
        private const int MaxPanTiltSpeed = 0x11;

        /// <summary>
        /// Minimum ZOOM speed.
        /// </summary>
        private const int MinZoomSpeed = 0x00;
        /// <summary>
        /// Maximum ZOOM speed.
        /// </summary>
        private const int MaxZoomSpeed = 0x08;
        #endregion

        #region Construction
        public ProtocolHitachi()
        {
            // Iris and auto focus are reported as unsupported.
            this.capabilities[PtzCapability.Iris] = false;
            this.capabilities[PtzCapability.AutoFocus] = false;
            this.data = new byte[ProtocolLength];
            this.data[0] = STX;
            // Byte 2 stays 0x00 in every frame, since no method writes it.
            this.data[2] = 0x00;
            this.data[9] = ETX;
            this.length = ProtocolLength;

        }
        #endregion

        #region Focus
        protected override void Focus(FocusSubFunction subFunc)
        {
            // Restores the full length on each call, because an earlier Auto or Manual focus may
            // have left it at 0.
            this.length = ProtocolLength;
            this.data[1] = this.address;
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                    // Auto and Manual set length to 0 and send nothing; every command sets the
                    // full length again.
                    this.length = 0;
                    break;
                case FocusSubFunction.Manual:
                    this.length = 0;
                    break;
                // The focus action sits in byte 3: 0x01 far, 0x02 near, 0x00 stop; Auto and Manual
                // leave byte 3 as the previous frame had it.
                case FocusSubFunction.Far:
                    this.data[3] = 0x01;
                    break;
                case FocusSubFunction.Near:
                    this.data[3] = 0x02;
                    break;
                case FocusSubFunction.Stop:
                    this.data[3] = 0x00;
                    break;
            }
            // Bytes 4–8 are fixed for focus frames; they are written in the Auto and Manual cases
            // too, where length 0 keeps them from being sent.
            this.data[4] = 0x00;
            this.data[5] = 0x00;
            this.data[6] = 0x00;
            this.data[7] = 0x40;
            this.data[8] = 0xFF;
            // The checksum is written last, after bytes 1–8 are final.
            this.data[10] = PtzHelper.HitachiSum(this.data, 1, 9, 0xFF);
        }
        #endregion

        #region FreeMove
        protected override void FreeMove(byte[] coordinates)
        {
            this.length = ProtocolLength;
            this.data[1] = this.address;

            FreeMoveItem item = new FreeMoveItem(coordinates);

            // Byte 3 is cleared and byte 4 starts empty, so direction and zoom bits can be ORed
            // in: East 0x02, West 0x04, North 0x08, South 0x10, zoom in 0x20, zoom out 0x40;
            // Invalid adds no bit.
            this.data[3] = 0x00;
            this.data[4] = 0x00;
            switch (item.PanTiltWay)
            {
                case Direction.East:
                    this.data[4] |= 0x02;
                    break;
                case Direction.South:
                    this.data[4] |= 0x10;
                    break;
                case Direction.West:
                    this.data[4] |= 0x04;
                    break;
                case Direction.North:
                    this.data[4] |= 0x08;
                    break;
                case Direction.SouthEast:
                    // Each diagonal is the OR of its two axis bits, e.g. South 0x10 plus East 0x02.
                    this.data[4] |= 0x12;
                    break;
                case Direction.SouthWest:
                    this.data[4] |= 0x14;
                    break;
                case Direction.NorthEast:
                    this.data[4] |= 0x0A;
                    break;
                case Direction.NorthWest:
                    this.data[4] |= 0x0C;
                    break;
            }
            // Zoom bits share byte 4 with pan-tilt, e.g. NorthEast 0x0A plus ZoomIn 0x20 gives
            // 0x2A.
            if (item.ZoomWay == Direction.ZoomIn)
            {
                this.data[4] |= 0x20;
            }
            else if (item.ZoomWay == Direction.ZoomOut)
            {
                this.data[4] |= 0x40;
            }

            // Pan and tilt speeds go through PtzHelper.NormalizeValue with the input range
            // 0x00–0x3F and the protocol range 0x00–0x11.
            data[5] = (byte)PtzHelper.NormalizeValue(item.PanSpeed, 0x00, 0x3F, MinPanTiltSpeed, MaxPanTiltSpeed);
            data[6] = (byte)PtzHelper.NormalizeValue(item.TiltSpeed, 0x00, 0x3F, MinPanTiltSpeed, MaxPanTiltSpeed);

            int speed = item.ZoomSpeed;
            if (speed == 0xFF)
            {
                //variable speed
                data[7] = 0x04;
            }
            else
            {
                // Any zoom speed other than 0xFF goes through NormalizeValue with the input range
                // 0x00–0x64 and the protocol range 0x00–0x08.
                data[7] = (byte)PtzHelper.NormalizeValue(item.ZoomSpeed, 0x00, 0x64, MinZoomSpeed, MaxZoomSpeed);
            }
            data[8] = 0xFF;
            this.data[10] = PtzHelper.HitachiSum(this.data, 1, 9, 0xFF);
        }
        #endregion

        #region StopAction
        protected override void StopAction()
        {
            // Stop reuses FreeMove, so it gets the same frame layout and checksum, with pan and
            // tilt speeds of zero.
            FreeMove(new byte[] { /*Flag*/0xFF, /*PanSpeed*/0x00, /*TiltSpeed*/0x00, /*ZoomSpeed*/0xFF, /*Command*/0x00 });
        }
        #endregion

        #region Preset
        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            // Preset frames put the action in byte 4 (0x03 set, 0x07 go, 0x05 clear) and the index
            // in byte 5, with 0xFF in bytes 6–8.
            this.length = ProtocolLength;
            this.data[1] = this.address;
            this.data[3] = 0x00;

            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    this.data[4] = 0x03;
                    break;
                case PresetSubFunction.Go:
                    this.data[4] = 0x07;
                    break;
                case PresetSubFunction.Clear:
                    this.data[4] = 0x05;
                    break;
            }
            this.data[5] = index;
            this.data[6] = 0xFF;
            this.data[7] = 0xFF;
            this.data[8] = 0xFF;
            this.data[10] = PtzHelper.HitachiSum(this.data, 1, 9, 0xFF);
        }
        #endregion
    }
}
