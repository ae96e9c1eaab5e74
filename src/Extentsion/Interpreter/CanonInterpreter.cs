/*
 * Builds Canon and Canon2 layouts framed by STX and ETX bytes and encodes them to bytes.
 * EnumCommandTemplates creates a base layout of STX, address, command byte, one empty slot and
 * ETX. It then builds three more layouts, each with one more empty slot. Interpret copies each
 * byte's Value, except the address, which it expands into two ASCII characters.
 */
using ALDEREL.PTZ.Core.Extentsion.Range;
using System;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core.Extentsion.Interpreter
{
    class CanonInterpreter : BaseInterpreter
    {
        Byte.BasicCommandByte STXCmd;
        Byte.UserInputCommandByte AddrCmd;
        Byte.BasicCommandByte ETXCmd;
        public CanonInterpreter()
        {
            Protocol = ProtocolType.Canon;
            STXCmd = new Byte.ReadableCommandByte(0xFF, true, "STX");
            AddrCmd = new Byte.UserInputCommandByte("Address", true, new MinMaxRange(0, 0xFF));
            ETXCmd = new Byte.ReadableCommandByte(0xEF, true, "ETX");
        }
        public override List<ExtendedCommand> EnumCommandTemplates()
        {
            var list = new List<ExtendedCommand>();

            // The command byte is 0 under Canon and 1 under any other protocol, which is Canon2
            // when the object comes from Create.
            var cmd = new Byte.BasicCommandByte((Protocol == ProtocolType.Canon) ? (byte)0 : (byte)1, true);
            ExtendedCommand c = new ExtendedCommand("No param command");
            c.Bytes.Add(STXCmd);
            c.Bytes.Add(AddrCmd);
            c.Bytes.Add(cmd);
            c.Bytes.Add(null);
            c.Bytes.Add(ETXCmd);
            list.Add(c);
            for (int i = 0; i < 3; i++)
            {
                // Each pass clones the previous template, not the base one, so the layouts grow.
                // Pass 0 gives 6 bytes, "1 bytes param command", and pass 2 gives 8 bytes.
                c = c.Clone() as ExtendedCommand;
                c.Name = string.Format("{0} bytes param command", i + 1);
                // Index 4 sits right before ETX, so ETX stays last.
                c.Bytes.Insert(4, null);
                list.Add(c);
            }

            return list;
        }
        public override byte[] Interpret(ExtendedCommand command)
        {
            var output = new List<byte>();
            foreach (var b in command.Bytes)
            {
                if (b.ToString() != AddrCmd.ToString())
                {
                    output.Add(b.Value);
                    continue;
                }
                // The address becomes two bytes, ASCII '0' and then '0' plus its value. For
                // example, address 3 gives 0x30 0x33.
                output.Add((byte)'0');
                output.Add((byte)('0' + b.Value));
            }
            return output.ToArray();
        }
    }
}
