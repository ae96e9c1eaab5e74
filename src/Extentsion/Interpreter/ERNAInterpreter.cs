/*
 * Builds a single 6-byte layout and encodes it. The layout has an STX of 0x02, an address, three
 * empty data slots and a checksum. Interpret copies each byte's Value, and at the checksum
 * position it writes PtzHelper.AddSum taken over the first five output bytes.
 */
using ALDEREL.PTZ.Core.Extentsion.Range;
using System;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core.Extentsion.Interpreter
{
    class ERNAInterpreter : BaseInterpreter
    {
        Byte.BasicCommandByte STXCmd;
        Byte.UserInputCommandByte AddrCmd;
        Byte.ReadableCommandByte ChecksumCmd;
        public ERNAInterpreter()
        {
            Protocol = ProtocolType.ERNA;
            STXCmd = new Byte.ReadableCommandByte(0x02, true, "STX");
            // The address may be any value from 0 to 0xFF.
            AddrCmd = new Byte.UserInputCommandByte("Address", true, new MinMaxRange(0, 0xFF));
            // Value 0 is only a placeholder: Interpret writes a computed sum in its place.
            ChecksumCmd = new Byte.ReadableCommandByte(0, true, "Checksum");
        }
        public override List<ExtendedCommand> EnumCommandTemplates()
        {
            var list = new List<ExtendedCommand>();
            
            var c = new ExtendedCommand("6 bytes command");
            c.Bytes.Add(STXCmd);
            c.Bytes.Add(AddrCmd);
            c.Bytes.Add(null);
            c.Bytes.Add(null);
            c.Bytes.Add(null);
            c.Bytes.Add(ChecksumCmd);
            list.Add(c);

            return list;
        }
        public override byte[] Interpret(ExtendedCommand command)
        {
            var output = new List<byte>();
            foreach (var b in command.Bytes)
            {
                // A byte is treated as the checksum when its text form equals the checksum
                // marker's text form. Every other byte passes through unchanged.
                if (b.ToString() != ChecksumCmd.ToString())
                {
                    output.Add(b.Value);
                    continue;
                }
                // The count is fixed at 5, which matches the five bytes that come before the
                // checksum in the 6-byte template.
                output.Add(PtzHelper.AddSum(output.ToArray(), 0, 5, 255));
            }
            return output.ToArray();
        }
    }
}
