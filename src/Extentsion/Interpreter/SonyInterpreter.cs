/*
 * Builds Sony-style command templates of five to nine slots and serializes them without any
 * checksum. Each template starts with the address slot and a fixed 0x01 and ends with 0xFF;
 * Interpret copies values in order, adding 0x80 to the slot named "Address".
 */
using ALDEREL.PTZ.Core.Extentsion.Byte;
using ALDEREL.PTZ.Core.Extentsion.Range;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core.Extentsion.Interpreter
{
    internal class SonyInterpreter : BaseInterpreter
    {
        private BaseCommandByte AddressCmd = new UserInputCommandByte("Address", true, new MinMaxRange(0, 7));
        private BaseCommandByte FirstCmd = new BasicCommandByte(0x01, true);
        private BaseCommandByte EndCmd = new BasicCommandByte(0xFF, true);

        public SonyInterpreter()
        {
            Protocol = ProtocolType.Sony;
        }

        public override List<ExtendedCommand> EnumCommandTemplates()
        {
            List<ExtendedCommand> _commands = new List<ExtendedCommand>();

            ExtendedCommand _command = new ExtendedCommand("5 bytes command");
            _command.Bytes.Add(AddressCmd);
            _command.Bytes.Add(FirstCmd);
            _command.Bytes.Add(null);
            _command.Bytes.Add(null);
            _command.Bytes.Add(EndCmd);
            _commands.Add(_command);
            // Each pass clones the previous template and inserts one more empty slot at index 2,
            // right after 0x01, giving the 6, 7, 8 and 9 byte variants while 0xFF stays last.
            for (int i = 0; i < 4; i++)
            {
                _command = _command.Clone() as ExtendedCommand;
                _command.Name = string.Format("{0} bytes command", 6 + i);
                _command.Bytes.Insert(2, null);
                _commands.Add(_command);
            }
            return _commands;
        }

        public override byte[] Interpret(ExtendedCommand command)
        {
            List<byte> results = new List<byte>();
            foreach (BaseCommandByte item in command.Bytes)
            {
                // Address 3 becomes 0x83; the 0-7 range keeps results within 0x80-0x87.
                if (item.ToString() == AddressCmd.ToString())
                    results.Add((byte)(0x80 + item.Value));
                else
                    results.Add(item.Value);
            }
            return results.ToArray();
        }
    }
}
