/*
 * A command byte carrying a display name; ToString returns its text, not its value, so
 * interpreters identify named slots such as a checksum by this text.
 */
namespace ALDEREL.PTZ.Core.Extentsion.Byte
{
    public class ReadableCommandByte : BasicCommandByte
    {
        public string Text { get; set; }
        public ReadableCommandByte()
        {
        }

        public ReadableCommandByte(byte value, bool readOnly, string text)
        {
            Value = value;
            ReadOnly = readOnly;
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }

        public override BaseCommandByte Clone()
        {
            return new ReadableCommandByte(this.Value, this.ReadOnly, this.Text);
        }
    }
}
