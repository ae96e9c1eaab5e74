using System;
using System.IO;
using System.Xml.Serialization;

namespace Alderel.Share
{
    /// <summary>
    /// Saves settings objects as XML text and reads them back.
    /// </summary>
    public static class SerializationHelper<T> where T : class
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));

        public static string SaveToString(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                _serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Returns null for null, empty or unreadable text.
        /// </summary>
        public static T LoadFromString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                using (StringReader reader = new StringReader(text))
                {
                    return _serializer.Deserialize(reader) as T;
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
