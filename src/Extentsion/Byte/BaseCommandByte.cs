/*
 * Abstract base for one byte of a command template, with cloning.
 */
namespace ALDEREL.PTZ.Core.Extentsion.Byte
{
    public abstract class BaseCommandByte
    {
        public byte Value { get; set; }
        public bool ReadOnly { get; set; }

        public abstract BaseCommandByte Clone();
    }
}
