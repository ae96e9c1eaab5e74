// STAND-IN: this file is a stand-in for a PTZ camera on a serial line, not a real device. It
// plays the camera's part for the tests and the example.
using System;
using System.Collections.Generic;
using System.Text;
using ALDEREL.PTZ.Core.Output;

namespace StubCamera
{
    /// <summary>
    /// A camera on a serial line. It parses the Pelco D, Sony VISCA and Panasonic AW frames
    /// written to it, keeps pan, tilt, zoom and iris from them, and queues the replies that Read
    /// hands back. Values are kept in the units the frames carry.
    /// </summary>
    public class SerialCamera : AsyncOutputterBase
    {
        private readonly Queue<byte> _replies = new Queue<byte>();
        private readonly object _lock = new object();

        public int Pan { get; set; }
        public int Tilt { get; set; }
        public int Zoom { get; set; }
        public int Iris { get; set; }

        /// <summary>
        /// Every frame written, in order.
        /// </summary>
        public List<byte[]> Received { get; } = new List<byte[]>();

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] frame = new byte[count];
            Array.Copy(buffer, offset, frame, 0, count);
            lock (_lock)
            {
                Received.Add(frame);
                if (count == 7 && frame[0] == 0xFF)
                    PelcoD(frame);
                else if (count > 0 && frame[0] == '#')
                    PanasonicAW(Encoding.ASCII.GetString(frame));
                else if (count >= 5 && (frame[0] & 0xF0) == 0x80 && frame[count - 1] == 0xFF)
                    Visca(frame);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_lock)
            {
                int read = 0;
                while (read < count && _replies.Count > 0)
                    buffer[offset + read++] = _replies.Dequeue();
                return read;
            }
        }

        private void Reply(params byte[] bytes)
        {
            foreach (byte b in bytes)
                _replies.Enqueue(b);
        }

        /// <summary>
        /// FF addr cmd1 cmd2 data1 data2 sum: absolute positions 0x4B, 0x4D, 0x4F and the queries
        /// 0x51, 0x53, 0x55, answered with 0x59, 0x5B, 0x5D and the value in data1 and data2.
        /// </summary>
        private void PelcoD(byte[] f)
        {
            int value = (f[4] << 8) | f[5];
            switch (f[3])
            {
                case 0x4B: Pan = value; break;
                case 0x4D: Tilt = value; break;
                case 0x4F: Zoom = value; break;
                case 0x51: PelcoReply(f[1], 0x59, Pan); break;
                case 0x53: PelcoReply(f[1], 0x5B, Tilt); break;
                case 0x55: PelcoReply(f[1], 0x5D, Zoom); break;
            }
        }

        private void PelcoReply(byte address, byte opcode, int value)
        {
            byte[] reply = { 0xFF, address, 0x00, opcode, (byte)(value >> 8), (byte)value, 0 };
            for (int i = 1; i < 6; i++)
                reply[6] += reply[i];
            Reply(reply);
        }

        /// <summary>
        /// 8x 01 04 47 pqrs FF sets the zoom, 8x 01 06 02 vv ww yyyy zzzz FF pan and tilt; the
        /// inquiries 8x 09 04 47 FF and 8x 09 06 12 FF are answered as y0 50 ... FF.
        /// </summary>
        private void Visca(byte[] f)
        {
            byte header = (byte)(0x80 + ((f[0] & 0x0F) << 4));
            if (f.Length == 9 && f[1] == 0x01 && f[2] == 0x04 && f[3] == 0x47)
                Zoom = Nibbles(f, 4);
            else if (f.Length == 15 && f[1] == 0x01 && f[2] == 0x06 && f[3] == 0x02)
            {
                Pan = Nibbles(f, 6);
                Tilt = Nibbles(f, 10);
            }
            else if (f.Length == 5 && f[1] == 0x09 && f[2] == 0x04 && f[3] == 0x47)
            {
                Reply(header, 0x50);
                Reply(ToNibbles(Zoom));
                Reply(0xFF);
            }
            else if (f.Length == 5 && f[1] == 0x09 && f[2] == 0x06 && f[3] == 0x12)
            {
                Reply(header, 0x50);
                Reply(ToNibbles(Pan));
                Reply(ToNibbles(Tilt));
                Reply(0xFF);
            }
        }

        private static int Nibbles(byte[] f, int start)
        {
            return (f[start] & 0xF) << 12 | (f[start + 1] & 0xF) << 8 | (f[start + 2] & 0xF) << 4 | (f[start + 3] & 0xF);
        }

        private static byte[] ToNibbles(int value)
        {
            return new[] { (byte)(value >> 12 & 0xF), (byte)(value >> 8 & 0xF), (byte)(value >> 4 & 0xF), (byte)(value & 0xF) };
        }

        /// <summary>
        /// "#AXIhhh" moves the iris, "#GI" asks for it and gets "gihhh".
        /// </summary>
        private void PanasonicAW(string text)
        {
            foreach (string command in text.Split(new[] { '#', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (command.StartsWith("AXI"))
                    Iris = Convert.ToInt32(command.Substring(3), 16);
                else if (command == "GI")
                    Reply(Encoding.ASCII.GetBytes(string.Format("gi{0:X3}\r", Iris)));
            }
        }
    }
}
