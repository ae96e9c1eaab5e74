/*
 * A named, ordered list of command bytes that interpreters turn into raw output, with a readable
 * text form and a copy method. A null entry marks a slot that has no byte yet.
 */
using System;
using System.Collections.Generic;
using ALDEREL.PTZ.Core.Extentsion.Byte;

namespace ALDEREL.PTZ.Core.Extentsion
{
    public class ExtendedCommand : ICloneable
    {
        public string Name { get; set; }
        /// <summary>
        /// These attributes let XmlSerializer write and read each listed derived byte type in Bytes
        /// under its own element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(typeof(BaseCommandByte))]
        [System.Xml.Serialization.XmlArrayItem(typeof(BasicCommandByte))]
        [System.Xml.Serialization.XmlArrayItem(typeof(ReadableCommandByte))]
        [System.Xml.Serialization.XmlArrayItem(typeof(UserInputCommandByte))]
        public List<BaseCommandByte> Bytes { get; set; }
        /// <summary>
        /// XmlSerializer needs a parameterless constructor; "Invalid" marks a command that was
        /// never given a name.
        /// </summary>
        public ExtendedCommand()
        {
            Name = "Invalid";
            Bytes = new List<BaseCommandByte>();
        }
        public ExtendedCommand(string name)
        {
            Name = name;
            Bytes = new List<BaseCommandByte>();
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Each null slot is shown as "??", so a list of a byte, then null, then a byte renders as
        /// "X ?? Y".
        /// </summary>
        public string BytesString
        {
            get
            {
                var words = new List<string>();
                foreach (var b in Bytes)
                {
                    words.Add(b == null ? "??" : b.ToString());
                }
                return string.Join(" ", words.ToArray());
            }
        }
        /// <summary>
        /// Null slots stay null in the copy; every other byte is copied through its own Clone.
        /// </summary>
        public object Clone()
        {
            var c = new ExtendedCommand(Name);
            foreach (var b in Bytes)
            {
                c.Bytes.Add(b == null ? null : b.Clone());
            }
            return c;
        }
    }
}
