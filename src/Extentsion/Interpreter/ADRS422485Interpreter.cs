/*
 * Builds a command layout of an address byte, data byte slots and a closing checksum, then turns
 * it into bytes. EnumCommandTemplates places the same address and checksum objects into 3- and
 * 4-byte templates. Interpret then writes each byte's Value, except that the checksum position
 * gets a value computed over the bytes already written.
 */
using ALDEREL.PTZ.Core.Extentsion.Range;
using System;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core.Extentsion.Interpreter
{
    public class ADRS422485Interpreter : BaseInterpreter
    {
        Byte.UserInputCommandByte AddrCmd;
        Byte.ReadableCommandByte ChecksumCmd;
        public ADRS422485Interpreter()
        {
            Protocol = ProtocolType.ADRS422RS485;
            // The address may be any value from 0 to 255.
            AddrCmd = new Byte.UserInputCommandByte("Address", true, new MinMaxRange(0, 255));
            // Value 0 is only a placeholder: Interpret replaces this byte's output with a computed
            // sum.
            ChecksumCmd = new Byte.ReadableCommandByte(0, true, "Checksum");
        }
        public override List<ExtendedCommand> EnumCommandTemplates()
        {
            var list = new List<ExtendedCommand>();
            
            var c = new ExtendedCommand("3 bytes command");
            c.Bytes.Add(AddrCmd);
            c.Bytes.Add(null);
            c.Bytes.Add(ChecksumCmd);
            list.Add(c);

            c = new ExtendedCommand("4 bytes command");
            c.Bytes.Add(AddrCmd);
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
                // A byte counts as the checksum when its text form equals the checksum marker's
                // text form.
                if (b.ToString() == ChecksumCmd.ToString())
                {
                    // The sum covers every byte written before this point, so in the 3-byte
                    // template it covers bytes 0 and 1.
                    output.Add(PtzHelper.SubstractSum(output.ToArray(), 0, output.Count, 255));
                    continue;
                }
                output.Add(b.Value);
            }
            return output.ToArray();
        }
    }
}
