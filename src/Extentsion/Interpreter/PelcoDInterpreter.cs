/*
 * Provides the seven-slot Pelco-D template and serializes it with an additive checksum. The
 * template is sync 0xFF, an address slot for 0-31, four empty slots the caller fills, and a
 * checksum slot. Interpret copies each slot's value, and when a slot prints as "Checksum" it
 * appends AddSum over the bytes collected so far instead.
 */
using ALDEREL.PTZ.Core.Extentsion.Byte;
using ALDEREL.PTZ.Core.Extentsion.Range;
using System.Collections.Generic;


namespace ALDEREL.PTZ.Core.Extentsion.Interpreter
{
    internal class PelcoDInterpreter : BaseInterpreter
    {
        private BasicCommandByte SyncCmd;
        private BasicCommandByte AddrCmd;
        private BasicCommandByte ChecksumCmd;
        public PelcoDInterpreter()
        {
            Protocol = ProtocolType.PelcoD;

            SyncCmd = new ReadableCommandByte(0xFF, true, "Sync");
            AddrCmd = new UserInputCommandByte("Address", true, new MinMaxRange(0, 31));
            ChecksumCmd = new ReadableCommandByte(0x00, true, "Checksum");
        }

        public override List<ExtendedCommand> EnumCommandTemplates()
        {
            List<ExtendedCommand> _commands = new List<ExtendedCommand>();

            ExtendedCommand _command = new ExtendedCommand("7 bytes command");
            _command.Bytes.Add(SyncCmd);
            _command.Bytes.Add(AddrCmd);
            _command.Bytes.Add(null);   // byte 3
            _command.Bytes.Add(null);   // byte 4
            _command.Bytes.Add(null);   // byte 5
            _command.Bytes.Add(null);   // byte 6
            _command.Bytes.Add(ChecksumCmd);

            _commands.Add(_command);
            return _commands;
        }

        public override byte[] Interpret(ExtendedCommand command)
        {
            List<byte> results = new List<byte>();
            foreach (BaseCommandByte item in command.Bytes)
            {
                // Slots are matched by their printed text, so the empty template slots must be
                // filled first; calling ToString on a null slot throws.
                if (item.ToString() != ChecksumCmd.ToString())
                {
                    results.Add(item.Value);
                    continue;
                }
                // At this point results holds six bytes, sync through byte 6.
                results.Add(PtzHelper.AddSum(results.ToArray(), 1, 6, 0xFF));
            }
            return results.ToArray();
        }
    }
}
