/*
 * Base for the allowed values of a byte. It maps between raw byte values and the text choices
 * offered to the user.
 */
using System;

namespace ALDEREL.PTZ.Core.Extentsion.Range
{
    /// <summary>
    /// XmlInclude lets the serializer handle a field typed as this base when it holds either
    /// derived range.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(MinMaxRange))]
    [System.Xml.Serialization.XmlInclude(typeof(OnOffRange))]
    public abstract class IValueRange
    {
        public abstract bool IsValid(byte value);
        public abstract string[] GetValues();
        public abstract byte GetByte(string value);
        public abstract string GetValue(byte value);
        public abstract object Clone();
    }
}
