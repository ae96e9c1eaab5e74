/*
 * Static helpers used by the protocol classes. They cover checksum variants over a byte range,
 * parsing text into a byte, hex formatting of buffers, linear speed scaling and mirroring of
 * pan/tilt directions. The private constructor prevents instances.
 */
using System;
using System.Linq;

namespace ALDEREL.PTZ.Core
{
    public class PtzHelper
    {
        const int BASE10 = 10;
        const int BASE16 = 16;       

        private PtzHelper()
        {
        }
     
        public static byte ToHexByte(string number)
        {            
            // Parses hexadecimal text, e.g. "1A" gives 26. Convert.ToByte throws OverflowException
            // above 0xFF and FormatException on text that is not hex.
            return Convert.ToByte(number,BASE16);
        }

        public static byte ToDecByte(string number)
        {
            return Convert.ToByte(number, BASE10);
        }
     
        /// <summary>
        /// Adds data[from] through data[to - 1] into an int, then masks with modular, which acts as
        /// modulo 256 only when modular is 0xFF. For example, 0x80 + 0x90 = 0x110 gives 0x10.
        /// </summary>
        public static byte AddSum(byte[] data,int from,int to,int modular)
        {
            int sum = 0;
            for (int i = from; i < to; i++)
            {
                sum += data[i];
            }
            return (byte)(sum & modular);
        }

        public static byte SubstractSum(byte[] data, int from, int to, int modular)
        {
            byte sum = AddSum(data, from, to, modular);
            // Two's complement of the sum, so the sum plus the result is 0 modulo 256; e.g. a sum
            // of 0x10 gives 0xF0.
            return (byte)(-sum);
        }
     
        public static byte HitachiSum(byte[] data, int from, int to, int modular)
        {
            byte sum = AddSum(data, from, to, modular);
            // For a byte, 0xFF minus the sum equals its bitwise inverse, so this gives the same
            // result as SamsungTSum.
            return (byte)(0xFF - sum);
        }
       
        public static byte SamsungTSum(byte[] data, int from, int to, int modular)
        {
            byte sum = AddSum(data, from, to, modular);
            // ~ promotes the byte to int, and the cast keeps the low 8 bits of the inverse.
            return (byte)(~sum);
        }
      
        public static byte XorSum(byte[] data, int from, int to)
        {
            // Starts from data[from], so from must be a valid index. The end index to is
            // exclusive, and any to up to from + 1 returns data[from] alone.
            int result = data[from];
            for (int i = from + 1; i < to; i++)
            {
                result ^= data[i];
            }
            return (byte)result;
        }
        
        public static string FormatBuffer(byte[] buffer)
        {
            string str = "";
            foreach (byte item in buffer)
            {
                // Each byte becomes two uppercase hex digits followed by a space, and Trim drops
                // the last space; e.g. { 0xA0, 0x01 } gives "A0 01".
                str += string.Format("{0:X2} ", item);
            }
            return str.Trim();
        }

        public static int NormalizeValue(int value, int srcMin, int srcMax, int dstMin, int dstMax)
        {
            // Integer linear mapping that truncates and does not clamp; srcMax equal to srcMin
            // divides by zero. Example: 50 mapped from 0–99 into 0–63 gives 50 * 63 / 99 = 31.
            return dstMin + ((value - srcMin) * (dstMax - dstMin) / (srcMax - srcMin));
        }

        public static Direction FlipDirection(Direction direction, bool reversePan, bool reverseTilt)
        {
            // Pan reversal swaps the east/west part and tilt reversal swaps the north/south part,
            // in that order. Both together turn NorthEast into SouthWest, and values without a
            // case pass through unchanged.
            Direction result = direction;
            if (reversePan)
            {
                switch (result)
                {
                    case Direction.East:
                        result = Direction.West;
                        break;
                    case Direction.West:
                        result = Direction.East;
                        break;
                    case Direction.NorthEast:
                        result = Direction.NorthWest;
                        break;
                    case Direction.NorthWest:
                        result = Direction.NorthEast;
                        break;
                    case Direction.SouthEast:
                        result = Direction.SouthWest;
                        break;
                    case Direction.SouthWest:
                        result = Direction.SouthEast;
                        break;
                }
            }

            if (reverseTilt)
            {
                switch (result)
                {
                    case Direction.North:
                        result = Direction.South;
                        break;
                    case Direction.South:
                        result = Direction.North;
                        break;
                    case Direction.NorthEast:
                        result = Direction.SouthEast;
                        break;
                    case Direction.NorthWest:
                        result = Direction.SouthWest;
                        break;
                    case Direction.SouthEast:
                        result = Direction.NorthEast;
                        break;
                    case Direction.SouthWest:
                        result = Direction.NorthWest;
                        break;
                }
            }
            return result;
        }
    }
}
