/*
 * Builds an eleven-slot Hitachi command template and turns a filled template into bytes.
 * EnumCommandTemplates returns one template: STX 0xA0, an address slot, a fixed 0x00, six empty
 * slots for the caller, ETX 0xAF and a checksum slot. Interpret walks the slots in order and emits
 * each value until it meets the checksum slot, which it replaces with HitachiSum over the bytes
 * gathered so far.
 */
using ALDEREL.PTZ.Core.Extentsion.Byte;
using ALDEREL.PTZ.Core.Extentsion.Range;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core.Extentsion.Interpreter
{
    internal class HitachiInterpreter : BaseInterpreter
    {
        private BasicCommandByte StxCmd;
        private BasicCommandByte AddrCmd;
        private BasicCommandByte EtxCmd;
        private BasicCommandByte ChecksumCmd;
        public HitachiInterpreter()
        {
            Protocol = ProtocolType.Hitachi;

            // These field instances go directly into every template, so changing a template slot's
            // Value changes the field itself.
            StxCmd = new ReadableCommandByte(0xA0, true, "STX");
            AddrCmd = new UserInputCommandByte("Address", true, new MinMaxRange(0x01, 0x1F));
            EtxCmd = new ReadableCommandByte(0xAF, true, "ETX");
            ChecksumCmd = new ReadableCommandByte(0x00, true, "Checksum");
        }

        public override List<ExtendedCommand> EnumCommandTemplates()
        {
            List<ExtendedCommand> _commands = new List<ExtendedCommand>();

            ExtendedCommand _command = new ExtendedCommand("11 bytes command");
            _command.Bytes.Add(StxCmd);
            _command.Bytes.Add(AddrCmd);
            _command.Bytes.Add(new BasicCommandByte(0x00, true)); // bytes 3
            _command.Bytes.Add(null);   // bytes 4
            _command.Bytes.Add(null);   // bytes 5
            _command.Bytes.Add(null);   // bytes 6
            _command.Bytes.Add(null);   // bytes 7
            _command.Bytes.Add(null);   // bytes 8
            _command.Bytes.Add(null);   // bytes 9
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
                if (item.ToString() != ChecksumCmd.ToString())
                {
                    results.Add(item.Value);
                    continue;
                }

                // In the standard template this is reached after ten bytes, so the checksum
                // becomes the eleventh byte; the slot's own 0x00 is never emitted.
                results.Add(PtzHelper.HitachiSum(results.ToArray(), 1, 9, 0xFF));
            }
            return results.ToArray();
        }
    }
}
