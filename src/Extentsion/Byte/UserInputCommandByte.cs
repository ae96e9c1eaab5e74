/*
 * A named command byte whose value is filled in later, paired with an allowed value range.
 */
using ALDEREL.PTZ.Core.Extentsion.Range;


namespace ALDEREL.PTZ.Core.Extentsion.Byte
{
    public class UserInputCommandByte : ReadableCommandByte
    {
        public IValueRange Range { get; set; }

        public UserInputCommandByte()
        {
        }

        public UserInputCommandByte(string text, bool readOnly, IValueRange range)
        {
            this.ReadOnly = readOnly;
            this.Text = text;
            this.Range = range;
        }

        public override BaseCommandByte Clone()
        {
            // Calls Range.Clone rather than reusing the reference; Value is copied separately
            // because this constructor does not set it.
            return new UserInputCommandByte(this.Text, this.ReadOnly, this.Range.Clone() as IValueRange) { Value = this.Value };
        }
    }
}
