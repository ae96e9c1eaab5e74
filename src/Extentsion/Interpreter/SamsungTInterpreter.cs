/*
 * Provides an eleven-slot Samsung-T template and its serializer. Slots run start 0xA0, camera ID
 * for 1-255, host ID 0x00, six empty data slots, end 0xAF and checksum. Interpret emits slot
 * values until the checksum slot, then appends SamsungTSum of those bytes with a count argument
 * taken from the slot total.
 */
using ALDEREL.PTZ.Core.Extentsion.Byte;
using ALDEREL.PTZ.Core.Extentsion.Range;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core.Extentsion.Interpreter
{
    internal class SamsungTInterpreter : BaseInterpreter
    {
        private BasicCommandByte StartCmd;
        private BasicCommandByte EndCmd;
        private BasicCommandByte SenderCmd;
        private BasicCommandByte TargetCmd;

        private ReadableCommandByte ChecksumCmd;
        public SamsungTInterpreter()
        {
            Protocol = ProtocolType.SamsungT;
            StartCmd = new ReadableCommandByte(0xA0, true, "Start");
            SenderCmd = new ReadableCommandByte(0x00, true, "Host ID");
            TargetCmd = new UserInputCommandByte("Camera ID", true, new MinMaxRange(1, 255));
            EndCmd = new ReadableCommandByte(0xAF, true, "End");
            ChecksumCmd = new ReadableCommandByte(0x00, true, "Checksum");
        }

        public override List<ExtendedCommand> EnumCommandTemplates()
        {
            List<ExtendedCommand> _commands = new List<ExtendedCommand>();

            ExtendedCommand _command = new ExtendedCommand("11 bytes command");
            _command.Bytes.Add(StartCmd);
            // In this frame the target comes before the sender, the reverse of the Samsung
            // template order.
            _command.Bytes.Add(TargetCmd);
            _command.Bytes.Add(SenderCmd);
            _command.Bytes.Add(null);
            _command.Bytes.Add(null);
            _command.Bytes.Add(null);
            _command.Bytes.Add(null);
            _command.Bytes.Add(null);
            _command.Bytes.Add(null);
            _command.Bytes.Add(EndCmd);
            _command.Bytes.Add(ChecksumCmd);

            _commands.Add(_command);
            return _commands;

        }

        public override byte[] Interpret(ExtendedCommand command)
        {
            List<byte> results = new List<byte>();

            foreach (BaseCommandByte item in command.Bytes)
            {
                // A null slot throws on ToString, so all six data slots must be set first.
                if (item.ToString() != ChecksumCmd.ToString())
                {
                    results.Add(item.Value);
                    continue;
                }
                // With eleven slots Count - 2 is 9, one less than the ten bytes gathered from
                // start through end, so this argument follows the template length.
                results.Add(PtzHelper.SamsungTSum(results.ToArray(), 1, command.Bytes.Count - 2, 0xFF));
            }
            return results.ToArray();

        }
    }
}
