/*
 * A plain command byte that prints as hex and copies its value and read-only flag when cloned.
 */
using System;

namespace ALDEREL.PTZ.Core.Extentsion.Byte
{
    public class BasicCommandByte : BaseCommandByte
    {
        public BasicCommandByte()
        {
        }
        public BasicCommandByte(byte value, bool readOnly)
        {
            Value = value;
            ReadOnly = readOnly;
        }

        public override string ToString()
        {
            // Value 10 prints as "0A".
            return String.Format("{0:X2}", Value);
        }

        public override BaseCommandByte Clone()
        {
            return new BasicCommandByte(this.Value, this.ReadOnly);
        }
    }
}
