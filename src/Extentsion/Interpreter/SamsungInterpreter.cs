/*
 * Provides a nine-slot Samsung command template and its serializer. The template is start 0xA0, a
 * fixed sender address 0x00, a target address slot for 0-255, five empty data slots and a
 * checksum. Interpret copies slot values in order and, on reaching the slot whose text is
 * "Checksum", appends HitachiSum of the collected bytes, passing an argument derived from the
 * command's slot count rather than a constant.
 */
using ALDEREL.PTZ.Core.Extentsion.Byte;
using ALDEREL.PTZ.Core.Extentsion.Range;
using System.Collections.Generic;


namespace ALDEREL.PTZ.Core.Extentsion.Interpreter
{
    internal class SamsungInterpreter : BaseInterpreter
    {
        private BasicCommandByte StartCmd;
        private BasicCommandByte SenderCmd;
        private BasicCommandByte TargetCmd;

        private ReadableCommandByte ChecksumCmd;
        public SamsungInterpreter()
        {
            Protocol = ProtocolType.Samsung;
            StartCmd = new ReadableCommandByte(0xA0, true, "Start");
            SenderCmd = new ReadableCommandByte(0x00, true, "Sender Addr");
            // Its Value stays 0 until a caller sets it, because this constructor leaves it unset.
            TargetCmd = new UserInputCommandByte("Target Addr", true, new MinMaxRange(0, 255));
            ChecksumCmd = new ReadableCommandByte(0x00, true, "Checksum");
        }

        public override List<ExtendedCommand> EnumCommandTemplates()
        {
            List<ExtendedCommand> _commands = new List<ExtendedCommand>();

            ExtendedCommand _command = new ExtendedCommand("9 bytes command");
            _command.Bytes.Add(StartCmd);
            _command.Bytes.Add(SenderCmd);
            _command.Bytes.Add(TargetCmd);
            // The five empty slots, indexes 3 to 7, must be filled before Interpret, which calls
            // ToString on every slot.
            _command.Bytes.Add(null);
            _command.Bytes.Add(null);
            _command.Bytes.Add(null);
            _command.Bytes.Add(null);
            _command.Bytes.Add(null);
            _command.Bytes.Add(ChecksumCmd);

            _commands.Add(_command);
            return _commands;

        }

        public override byte[] Interpret(ExtendedCommand command)
        {
            List<byte> results = new List<byte>();

            foreach (BaseCommandByte item in command.Bytes)
            {
                // Because of the text comparison, any other ReadableCommandByte named "Checksum"
                // would also be replaced by a computed checksum.
                if ( item.ToString() != ChecksumCmd.ToString())
                {
                    results.Add(item.Value);
                    continue;
                }
                // With a nine-slot template, Count - 1 is 8, equal to the number of bytes
                // collected so far. The sum is inverted as in ProtocolSamsung: 0xFF minus the sum.
                results.Add(PtzHelper.HitachiSum(results.ToArray(), 1, command.Bytes.Count - 1, 0xFF));
            }
            return results.ToArray();

        }
    }
}
