/*
 * Encodes the Samsung-T camera protocol as fixed 11-byte frames in the inherited data buffer. Each
 * command method maps its sub-function or move to two command bytes and four data bytes and passes
 * them to FillCmd. FillCmd writes the whole frame, from start byte to checksum, in one pass, so
 * nothing from an earlier command survives. Moves combine direction and zoom bits in one byte and
 * scale speeds from 0–99 into the device's ranges through PtzHelper.NormalizeValue. Auto and
 * manual focus and iris throw UnsupportedException.
 */
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("Samsung-T")]
    class ProtocolSamsungT : ProtocolBase
    {
        const int ProtocolLength = 0x0B;
        const byte STX = 0xA0;
        const byte ETX = 0xAF;

        public ProtocolSamsungT()
        {
            data = new byte[ProtocolLength];
            length = ProtocolLength;
        }
        
        protected override void StopAction()
        {
            // All command and data bytes are zero, so the frame carries no direction, zoom, focus
            // or iris bits.
            FillCmd(0x00, 0x00, 0x00, 0x00, 0x00, 0x00);
        }
        
        protected override void Focus(FocusSubFunction subFunc)
        {
            byte value = 0;

            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    throw new UnsupportedException("SamsungT doesn't support auto/manual focus command");                

                case FocusSubFunction.Far:
                    value = 0x01;
                    break;

                case FocusSubFunction.Near:
                    value = 0x02;
                    break;

                case FocusSubFunction.Stop:
                    value = 0x00;
                    break;
            }

            // The focus code goes in command byte 1. Every focus frame, Stop included, puts 0x40
            // in data byte 3.
            FillCmd(value, 0x00, 0x00, 0x00, 0x40, 0x00);
        }

        protected override void Iris(IrisSubFunction subFunc)
        {
            byte value = 0;

            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                case IrisSubFunction.Manual:
                    throw new UnsupportedException("SamsungT doesn't support auto/manual iris command");                
                   
                case IrisSubFunction.Open:
                    // Iris codes also go in command byte 1: Open is 0x10, Close 0x08 and Stop
                    // 0x00.
                    value = 0x10;
                    break;

                case IrisSubFunction.Close:
                    value = 0x08;
                    break;

                case IrisSubFunction.Stop:
                    value = 0x00;
                    break;
            }
            
            FillCmd(value, 0x00, 0x00, 0x00, 0x00, 0x00);
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            byte val1 = 0;

            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    // Command byte 2 selects set (0x03), go (0x07) or clear (0x05).
                    val1 = 0x03;
                    break;
                case PresetSubFunction.Go:
                    val1 = 0x07;
                    break;
                case PresetSubFunction.Clear:
                    val1 = 0x05;
                    break;
            }

            //Data1 : Preset Number
            FillCmd(0x00, val1, index, 0x00, 0x00, 0x00);
        }

        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem item = new FreeMoveItem(coordinates);

            byte val2 = 0;

            switch (item.PanTiltWay)
            {
                case Direction.East:
                    // Direction bits for command byte 2 are East 0x02, West 0x04, North 0x08 and
                    // South 0x10. Each diagonal ORs its two axes, e.g. SouthEast 0x12 = 0x10 |
                    // 0x02. Any other direction leaves 0.
                    val2 = 0x02;
                    break;
                case Direction.South:
                    val2 = 0x10;
                    break;
                case Direction.West:
                    val2 = 0x04;
                    break;
                case Direction.North:
                    val2 = 0x08;
                    break;
                case Direction.SouthEast:
                    val2 = 0x12;
                    break;
                case Direction.SouthWest:
                    val2 = 0x14;
                    break;
                case Direction.NorthEast:
                    val2 = 0x0A;
                    break;
                case Direction.NorthWest:
                    val2 = 0x0C;
                    break;
            }

            switch (item.ZoomWay)
            {
                case Direction.ZoomIn:
                    // Zoom bits are ORed on top of the direction, so one frame can pan, tilt and
                    // zoom together; e.g. NorthEast with ZoomIn gives 0x2A.
                    val2 |= 0x20;
                    break;
                case Direction.ZoomOut:
                    val2 |= 0x40;
                    break;
            }

            byte pan = 0;
            byte tilt = 0;
            byte zoom = 0;

            // Integer scaling from 0–99: pan speed 50 gives 50 * 63 / 99 = 31, and zoom speed 50
            // gives 1 + 50 * 7 / 99 = 4. Inputs above 99 are not clamped and can exceed the target
            // range.
            pan = (byte)PtzHelper.NormalizeValue(item.PanSpeed, 0, 99, 0, 63);
            tilt = (byte)PtzHelper.NormalizeValue(item.TiltSpeed, 0, 99, 0, 63);
            zoom = (byte)PtzHelper.NormalizeValue(item.ZoomSpeed, 0, 99, 1, 8);
            
            FillCmd(0x00, val2, pan, tilt, zoom, 0x00);
        }

        private void FillCmd(
            byte cmd1, 
            byte cmd2,
            byte data1, 
            byte data2,
            byte data3,
            byte data4)
        {
            data[0] = STX;
            data[1] = Address;
            data[2] = 0x00;
            data[3] = cmd1;
            data[4] = cmd2;
            data[5] = data1;
            data[6] = data2;
            data[7] = data3;
            data[8] = data4;
            data[9] = ETX;
            // The checksum covers bytes 1 to 8, from the address through data byte 4, leaving out
            // the start and end bytes. The low 8 bits of the sum are then inverted; e.g. a stop to
            // address 1 sums to 1 and gives 0xFE.
            data[10] = PtzHelper.SamsungTSum(data,1,9,0xff);            
        }
    }
}
