/*
 * Turns generic pan-tilt-zoom requests into ERNA packets in the data buffer and length field
 * inherited from ProtocolBase. Single commands are 6-byte frames (STX, address, command, two data
 * bytes, checksum) or 5-byte frames with one data byte, built by the two Fill helpers. Moves that
 * carry speeds, and storing a preset, need two frames each. Those frames are collected as
 * DelayedCommandItem entries, serialized, and copied back over the data buffer, and length takes
 * the serialized size. Direction and zoom bits from FindDirection share one data byte, so a single
 * move frame can carry both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// ERNA protocol implementation.
    /// </summary>
    [DisplayName("ERNA")]
    class ProtocolERNA : ProtocolBase
    {
        #region Constants
        /// <summary>
        /// Protocol length (fixed length).
        /// </summary>
        private const int ProtocolLength = 6;

        /// <summary>
        /// Start byte written at index 0 of every 5- and 6-byte frame.
        /// </summary>
        private const byte STX = 0x02;
        #endregion

        #region Construction
        public ProtocolERNA()
        {
            Capabilities[PtzCapability.AutoIris] = true;
            Capabilities[PtzCapability.Aux] = true;
            Capabilities[PtzCapability.ClearPreset] = true;
            AuxCount = 8;
            // The buffer is 60 bytes rather than 6 because FreeMove and Preset copy a serialized
            // multi-frame sequence into it; a sequence longer than 60 bytes would make Array.Copy
            // throw.
            this.data = new byte[60];
            // Both Fill helpers set this flag back to false, so it is off after any packet is
            // built here.
            this.repeatable = true;//send continuously, as a heartbeat
            this.rate = 500;       //heartbeat send interval
        }
        #endregion

        #region FreeMove
        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem item = new FreeMoveItem(coordinates);

            // With no pan or tilt direction, one 0x01 frame carrying only the zoom bits is built,
            // and no speed frame is added.
            if (item.PanTiltWay == Direction.Invalid)
            {
                Fill6BytesPacket(0x01, FindDirection(item.ZoomWay), 0x00);
            }
            else
            {
                List<DelayedCommandItem> cmd = new List<DelayedCommandItem>();

                // Scales the raw pan and tilt speed bytes at indexes 1 and 2 from 0–63 to 0–255,
                // e.g. 63 gives 255 and 32 gives 8160/63 = 129; inputs above 63 give more than
                // 255, and the byte cast keeps only the low 8 bits.
                byte panSpeed = (byte)((coordinates[1] * 255) / 63);
                byte tiltSpeed = (byte)((coordinates[2] * 255) / 63);
                // The speed frame, command 0x0E, is queued before the direction frame.
                Fill6BytesPacket(0x0E, panSpeed, tiltSpeed);
                cmd.Add(new DelayedCommandItem(10, this.data, this.length));
                // Pan-tilt and zoom bits are ORed into one data byte, e.g. NorthEast 0x05 with
                // ZoomIn 0x20 gives 0x25.
                Fill6BytesPacket(0x01, (byte)(FindDirection(item.PanTiltWay) | FindDirection(item.ZoomWay)), 0x00);
                cmd.Add(new DelayedCommandItem(10, this.data, this.length));

                // The serialized sequence replaces the single frame in data, and length becomes
                // the length of the whole sequence.
                byte[] buf = DelayedCommandSerializer.Serialize(cmd);
                Array.Copy(buf, this.data, buf.Length);
                this.length = buf.Length;
            }
        }
        #endregion

        #region StopAction
        protected override void StopAction()
        {
            // Command 0x01 with no direction, focus or iris bits set; the Focus and Iris Stop
            // cases reuse it because they drive the same command.
            Fill6BytesPacket(0x01, 0x00, 0x00);
        }
        #endregion

        #region Focus
        protected override void Focus(FocusSubFunction subFunc)
        {
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    // Thrown before any byte is written, so the previous packet stays in the
                    // buffer unchanged.
                    throw new UnsupportedException("ERNA doesn't support auto/manual focus command");
                case FocusSubFunction.Far:
                    // Focus uses the upper bits of command 0x01's first data byte (Far 0x80, Near
                    // 0x40), above the direction and zoom bits 0x01–0x20.
                    Fill6BytesPacket(0x01, 0x80, 0x00);
                    break;
                case FocusSubFunction.Near:
                    Fill6BytesPacket(0x01, 0x40, 0x00);
                    break;
                case FocusSubFunction.Stop:
                    StopAction();
                    break;
            }
        }
        #endregion

        #region Iris
        protected override void Iris(IrisSubFunction subFunc)
        {
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                    // Auto iris is a separate command, 0x10, with fixed data bytes.
                    Fill6BytesPacket(0x10, 0x07, 0x88);
                    break;
                case IrisSubFunction.Manual:
                    // Manual iris has no frame: a zero length leaves nothing to send, and the next
                    // Fill call sets the length again.
                    length = 0;
                    break;
                case IrisSubFunction.Open:
                    // Open and Close use the second data byte of command 0x01 (0x01 and 0x02),
                    // leaving the direction byte zero.
                    Fill6BytesPacket(0x01, 0x00, 0x01);
                    break;
                case IrisSubFunction.Close:
                    Fill6BytesPacket(0x01, 0x00, 0x02);
                    break;
                case IrisSubFunction.Stop:
                    StopAction();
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
                    // Storing a preset builds two 5-byte frames, 0x06 then 0x05, both carrying the
                    // index, and serializes them into data the same way FreeMove handles its speed
                    // and direction pair.
                    List<DelayedCommandItem> cmd = new List<DelayedCommandItem>();
                    Fill5BytesPacket(0x06, index);
                    cmd.Add(new DelayedCommandItem(10, this.data, this.length));
                    Fill5BytesPacket(0x05, index);
                    cmd.Add(new DelayedCommandItem(10, this.data, this.length));
                    byte[] buf = DelayedCommandSerializer.Serialize(cmd);
                    Array.Copy(buf, this.data, buf.Length);
                    this.length = buf.Length;
                    break;
                case PresetSubFunction.Go:
                    // Go and Clear need one 5-byte frame each: 0x02 recalls and 0x07 clears.
                    Fill5BytesPacket(0x02, index);
                    break;
                case PresetSubFunction.Clear:
                    Fill5BytesPacket(0x07, index);
                    break;
            }
        }
        #endregion

        #region AUX
        protected override void AUX(AuxSubFunction subFunc, int index)
        {
            // The base class handles the call first; the frame is built only if that call returns.
            base.AUX(subFunc, index);
            switch (subFunc)
            {
                case AuxSubFunction.On:
                    // The aux number goes in the first data byte and the state in the second (0x01
                    // on, 0x00 off); the cast keeps only the low 8 bits of index.
                    Fill6BytesPacket(0x0C, (byte)index, 0x01);
                    break;

                case AuxSubFunction.Off:
                    Fill6BytesPacket(0x0C, (byte)index, 0x00);
                    break;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Builds a 6-byte command packet.
        /// </summary>
        /// <param name="cmd"> Command byte. </param>
        /// <param name="data1"> First data byte. </param>
        /// <param name="data2"> Second data byte. </param>
        private void Fill6BytesPacket(byte cmd, byte data1, byte data2)
        {
            this.data[0] = STX;
            this.data[1] = this.address;
            this.data[2] = cmd;
            this.data[3] = data1;
            this.data[4] = data2;
            // Checksum over the five bytes before it, from PtzHelper.AddSum with 0xFF as its last
            // argument.
            this.data[5] = PtzHelper.AddSum(this.data, 0, 5, 0xFF);
            this.length = 6;
            this.repeatable = false;
        }

        /// <summary>
        /// Builds a 5-byte command packet.
        /// </summary>
        /// <param name="cmd"> Command byte. </param>
        /// <param name="data1"> First data byte. </param>
        private void Fill5BytesPacket(byte cmd, byte data1)
        {
            this.data[0] = STX;
            this.data[1] = this.address;
            this.data[2] = cmd;
            this.data[3] = data1;
            // Checksum over bytes 0–3, stored at index 4.
            this.data[4] = PtzHelper.AddSum(this.data, 0, 4, 0xFF);
            this.length = 5;
            this.repeatable = false;
        }

        /// <summary>
        /// Maps a direction to its ERNA bit: East 0x01, West 0x02, North 0x04, South 0x08, each
        /// diagonal the OR of two (SouthWest 0x0A = 0x08 | 0x02), ZoomIn 0x20, ZoomOut 0x10.
        /// Invalid and any other value give 0x00, so callers can OR the result without checking
        /// first.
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
                    dir = 0x20;
                    break;
                case Direction.ZoomOut:
                    dir = 0x10;
                    break;
            }
            return dir;
        }
        #endregion
    }
}
