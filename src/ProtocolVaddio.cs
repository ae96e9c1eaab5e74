/*
 * Overrides the absolute pan/tilt command from ProtocolSony for this camera. It checks the ranges,
 * fills the frame with one value nibble per byte and sets length to 16.
 */
using System;

namespace ALDEREL.PTZ.Core
{
    class ProtocolVaddio : ProtocolSony
    {
        public override void AbsolutePanAndTilt(int speed, int panPosition, int tiltPosition)
        {
            if (panPosition < 0 || panPosition > 3600)
            {
                throw new Exception("Pan value out of range. Expected 0~3600. ");
            }
            if (tiltPosition < -300 || tiltPosition > 900)
            {
                throw new Exception("Tilt value out of range. Expected -300~900. ");
            }

            // Speed is multiplied by 2.3 with integer division and then 1 is added: speed 10 gives
            // 24, or 0x18.
            int s = 0x1 + (speed * 23) / 10;


            data[(int)SendCommandIndex.Header] = 0x81;
            data[(int)SendCommandIndex.Destination] = 0x01;
            data[(int)SendCommandIndex.DataLength] = 0x06;
            data[(int)SendCommandIndex.Type] = 0x02;

            data[(int)SendCommandIndex.PanSpeed] = (byte)s;
            data[(int)SendCommandIndex.TiltSpeed] = (byte)s;

            // Pan is scaled by 20.8 and offset so that 1800 maps to 0. Pan 0 gives -37440, whose
            // low 20 bits, 0xF6DC0, are sent as F,6,D,C,0.
            int ps = ((panPosition * 208) / 10) - 37440;
            data[(int)SendCommandIndex.PanPosition + 0] = (byte)((ps & 0xF0000) >> 16);
            data[(int)SendCommandIndex.PanPosition + 1] = (byte)((ps & 0xF000) >> 12);
            data[(int)SendCommandIndex.PanPosition + 2] = (byte)((ps & 0xF00) >> 8);
            data[(int)SendCommandIndex.PanPosition + 3] = (byte)((ps & 0xF0) >> 4);
            data[(int)SendCommandIndex.PanPosition + 4] = (byte)(ps & 0xF);

            // Tilt is scaled by 20.8 with no offset and sent as its low 16 bits: -300 gives -6240,
            // sent as E,7,A,0.
            int ts = (tiltPosition * 208) / 10;
            data[(int)SendCommandIndex.TiltPosition + 0] = (byte)((ts & 0xF000) >> 12);
            data[(int)SendCommandIndex.TiltPosition + 1] = (byte)((ts & 0xF00) >> 8);
            data[(int)SendCommandIndex.TiltPosition + 2] = (byte)((ts & 0xF0) >> 4);
            data[(int)SendCommandIndex.TiltPosition + 3] = (byte)(ts & 0xF);

            data[(int)SendCommandIndex.EndOfMessage] = 0xff;

            length = 16;
        }
    }
}
