/*
 * Provides the eight-slot Pelco-P template and serializes it with an XOR checksum. Slots are STX
 * 0xA0, an address for 0-31, four empty data slots, ETX 0xAF and the checksum. Interpret emits
 * slot values in order and replaces the checksum slot with XorSum of the bytes already emitted.
 */
using ALDEREL.PTZ.Core.Extentsion.Byte;
using ALDEREL.PTZ.Core.Extentsion.Range;
using System.Collections.Generic;


namespace ALDEREL.PTZ.Core.Extentsion.Interpreter
{
    internal class PelcoPInterpreter : BaseInterpreter
    {
        private BasicCommandByte StxCmd;
        private BasicCommandByte AddrCmd;
        private BasicCommandByte EtxCmd;
        private BasicCommandByte ChecksumCmd;
        public PelcoPInterpreter()
        {
            Protocol = ProtocolType.PelcoP;

            StxCmd = new ReadableCommandByte(0xA0, true, "STX");
            AddrCmd = new UserInputCommandByte("Address", true, new MinMaxRange(0, 31));
            EtxCmd = new ReadableCommandByte(0xAF, true, "ETX");
            ChecksumCmd = new ReadableCommandByte(0x00, true, "Checksum");
        }

        public override List<ExtendedCommand> EnumCommandTemplates()
        {
            List<ExtendedCommand> _commands = new List<ExtendedCommand>();

            ExtendedCommand _command = new ExtendedCommand("8 bytes command");
            // The template holds the interpreter's own field instances, not copies of them.
            _command.Bytes.Add(StxCmd);
            _command.Bytes.Add(AddrCmd);
            _command.Bytes.Add(null);    // byte 3
            _command.Bytes.Add(null);    // byte 4
            _command.Bytes.Add(null);    // byte 5
            _command.Bytes.Add(null);    // byte 6
            _command.Bytes.Add(EtxCmd);
            _command.Bytes.Add(ChecksumCmd);

            _commands.Add(_command);
            return _commands;

        }

        public override byte[] Interpret(ExtendedCommand command)
        {
            List<byte> results = new List<byte>();

            foreach (BaseCommandByte item in command.Bytes)
            {
                // A slot counts as the checksum only if its text is "Checksum"; a plain byte
                // prints as two hex digits and can never match.
                if (item.ToString() != ChecksumCmd.ToString())
                {
                    results.Add(item.Value);
                    continue;
                }
                // Seven bytes are collected by now, STX through ETX.
                results.Add(PtzHelper.XorSum(results.ToArray(), 0, 7));
            }
            return results.ToArray();
        }
    }
}
