/*
 * Packs a list of timed command items into one byte array and reads it back. The layout is a
 * DelayedCommandTag marker, an item count, then each item's DelayTime, Length and the first Length
 * bytes of Command, all written by BinaryWriter in little-endian order. Deserialize reverses this
 * and returns null rather than a partial list when the data does not match.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ALDEREL.PTZ.Core
{
    public class DelayedCommandSerializer
    {
        // The special tag to identify a delayed serialized command.
        public const uint DelayedCommandTag = 0xFEFDEAEB;

        /// <summary>
        /// Length must not exceed the size of Command, or Write(byte[], int, int) throws. Example,
        /// with DelayTime and Length as the 32-bit integers Deserialize reads: two items with
        /// 3-byte commands give 8 header bytes plus 2 × (8 + 3), which is 30 bytes.
        /// </summary>
        public static byte[] Serialize(List<DelayedCommandItem> items)
        {
            MemoryStream ms = new MemoryStream(1024);
            BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(DelayedCommandTag);
            bw.Write(items.Count);

            byte[] buffer;
            foreach (DelayedCommandItem item in items)
            {
                bw.Write(item.DelayTime);
                bw.Write(item.Length);
                bw.Write(item.Command, 0, item.Length);
            }

            // GetBuffer returns the stream's whole backing array, which can be longer than what
            // was written, so only ms.Length bytes are copied out.
            buffer = new byte[ms.Length];
            Array.Copy(ms.GetBuffer(), buffer, ms.Length);

            bw.Close();
            ms.Close();

            return buffer;
        }

        public static List<DelayedCommandItem> Deserialize(byte[] buffer)
        {
            List<DelayedCommandItem> result = null;
            try
            {
                MemoryStream ms = new MemoryStream(buffer);
                BinaryReader br = new BinaryReader(ms);

                uint tag = br.ReadUInt32();
                if (tag != DelayedCommandTag)
                    return null;

                // A count of zero returns null, so an empty list does not come back as an empty
                // list. A read past the end of the buffer throws and ends in the catch below as
                // null.
                int count = br.ReadInt32();
                if (count == 0)
                    return null;

                result = new List<DelayedCommandItem>();
                for (int i = 0; i < count; i++)
                {
                    DelayedCommandItem item = new DelayedCommandItem();

                    item.DelayTime = br.ReadInt32();

                    item.Length = br.ReadInt32();
                    item.Command = br.ReadBytes(item.Length);

                    result.Add(item);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return result;
        }
    }
}
