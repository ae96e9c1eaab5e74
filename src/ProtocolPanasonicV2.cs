/*
 * Builds fixed-format serial command frames for a camera, one frame per requested action. Each
 * action method first calls FormatCommands, which puts a new frame into the shared data buffer and
 * sets length to match. That frame holds the header, the device address, the sub-command prefix
 * and the end marker. The method then writes its five payload bytes at positions 12 to 16.
 * Movement commands get their direction bytes from FillDirectionCommand and their speed digits
 * from FillSpeedCommand. Each build starts from a fresh array, so no bytes carry over between
 * commands, and actions that only call FormatCommands leave the payload as zero bytes.
 */
using System;
using System.Threading;

namespace ALDEREL.PTZ.Core
{
    class ProtocolPanasonicV2 : ProtocolBase
    {
        /// <summary>
        /// Top of the speed scale used by FreeMove; dividing by 64 maps input 0 to 63 onto a single
        /// hex digit.
        /// </summary>
        private const int MaxMoveSpeed = 0x10;

        //Preset range 0x00 to 0x3f.
        private const int MaxPreset = 0x40;

        private const int ZoomFocusSpeed = 0x02;

        //Command length
        private int ProtocolLength = 0x12;

        /// <summary>
        /// A frame with N sub-commands gets entry N-1 at position 8; the ten entries cover counts 1
        /// through maxCmdNo.
        /// </summary>
        private byte[] NCommands = { 0x37, 0x46, 0x4E, 0x56, 0x5E, 0x66, 0x6E, 0x76, 0x7E, 0x28 };

        private const int maxCmdNo = 10;
        private const int minCmdNo = 1;

        //STX
        private const byte Stx = 0x2;

        //ETX
        private const byte Etx = 0x3;

        /// <summary>
        /// Builds a single sub-command frame at once, so data and length hold a valid frame before
        /// any action method runs.
        /// </summary>
        internal ProtocolPanasonicV2() 
        {
            FormatCommands(1);
        }

        protected override void ZoomOut() 
        {
            FormatCommands(1);
            data[12] = 0x32;
            data[13] = 0x36;
            data[14] = 0x31;
            data[15] = 0x30;
            data[16] = 0x30;
        }

        protected override void ZoomIn()
        {
            FormatCommands(1);
            data[12] = 0x32;
            data[13] = 0x32;
            data[14] = 0x31;
            data[15] = 0x30;
            data[16] = 0x30;
        }

        /// <summary>
        /// Blocks the calling thread for 100 ms before the stop frame is built.
        /// </summary>
        protected override void StopAction() 
        {
            Thread.Sleep(100);
            FormatCommands(1);
            data[12] = 0x32;
            data[13] = 0x38;
            data[14] = 0x31;
            data[15] = 0x30;
            data[16] = 0x30;
        }

        /// <summary>
        /// The index is checked after FormatCommands has run, so an index above 64 leaves a frame
        /// with a zero payload in data instead of the previous command. Store codes are the index
        /// plus 0x63, written as two uppercase hex digits at positions 15 and 16. Index 1 gives 100
        /// = 0x64, written as '6','4', and index 64 gives 0xA3.
        /// </summary>
        protected override void SetPreset(byte[] presetIndex) 
        {
            FormatCommands(1);

            //CommandNo
            if (presetIndex[0] > MaxPreset)
            {
                return;
            }

            //Protocol: Presetstore = a + 99, Presetcall = f - 1 
            int count = presetIndex[0] + 0x63;

            //Hex transit
            string str = String.Format("{0:X2}", count);

            //Convert to char[]
            char[] chars = str.ToCharArray();

            data[12] = 0x33;
            data[13] = 0x30;
            data[14] = 0x30;
            data[15] = (byte)chars[0];
            data[16] = (byte)chars[1];
        }

        /// <summary>
        /// Recall codes are the index minus 1 as two hex digits, so index 1 gives "00" and index 10
        /// gives "09". Index 0 gives -1, which {0:X2} prints as "FFFFFFFF", so 'F','F' is written.
        /// </summary>
        protected override void GotoPreset(byte[] presetIndex) 
        {
            FormatCommands(1);

            //CommandNo
            if (presetIndex[0] > MaxPreset)
            {
                return;
            }

            //Protocol: Presetstore = a + 99, Presetcall = f - 1 
            int count = presetIndex[0] - 0x1;

            //Hex transit
            string str = String.Format("{0:X2}", count);

            //Convert to char[]
            char[] chars = str.ToCharArray();

            data[12] = 0x33;
            data[13] = 0x30;
            data[14] = 0x30;
            data[15] = (byte)chars[0];
            data[16] = (byte)chars[1];
        }

        protected override void ClearPreset(byte[] presetIndex) 
        {
            FormatCommands(1);
        }

        protected override void MenuOpen() 
        {
            FormatCommands(1);
        }

        protected override void MenuClose() 
        {
            FormatCommands(0x01);
        }

        /// <summary>
        /// extraData[0] holds a MenuMoveCommand value. Each of the four directions builds a frame
        /// with a zero payload, and any other value throws.
        /// </summary>
        protected override void MenuMove(byte[] extraData) 
        {
            MenuMoveCommand cmd = (MenuMoveCommand)extraData[0];
            switch (cmd)
            {
                case MenuMoveCommand.moveLeft:
                    MenuLeft();
                    break;
                case MenuMoveCommand.moveRight:
                    MenuRight();
                    break;
                case MenuMoveCommand.moveUp:
                    MenuUp();
                    break;
                case MenuMoveCommand.moveDown:
                    MenuDown();
                    break;
                default:
                    throw new Exception("Unsported in PanasonicV2. ");
            }
        }

        protected void MenuLeft()
        {
            FormatCommands(1);
        }

        protected void MenuRight()
        {
            FormatCommands(1);
        }

        protected void MenuUp() 
        {
            FormatCommands(1);
        }

        protected void MenuDown() 
        {
            FormatCommands(1);
        }

        /// <summary>
        /// IrisOpen and IrisClose share positions 12 to 15 and differ only in the last payload
        /// byte.
        /// </summary>
        protected override void IrisOpen() 
        {
            FormatCommands(1);
            data[12] = 0x33;
            data[13] = 0x30;
            data[14] = 0x30;
            data[15] = 0x41;
            data[16] = 0x38;
        }

        protected override void IrisClose() 
        {
            FormatCommands(1);
            data[12] = 0x33;
            data[13] = 0x30;
            data[14] = 0x30;
            data[15] = 0x41;
            data[16] = 0x39;
        }

        protected override void FreeMove(byte[] coordinates) 
        {
            FormatCommands(1);
            // coordinates[0] is a Direction value, and coordinates[1] and coordinates[2] are the
            // two speeds.
            Direction direction = (Direction)coordinates[0];
            // Example: an input of 63 gives 15 and an input of 32 gives 8. The results are stored
            // as hex digit characters in positions 15 and 16, e.g. 15 as 'F'.
            int x = ((MaxMoveSpeed * coordinates[1]) / 64);
            int y = ((MaxMoveSpeed * coordinates[2]) / 64);
            // A direction outside the eight handled cases leaves positions 12 to 14 as zero.
            FillDirectionCommand(direction);
            // Only the first character of each hex string is kept. An input of 64 gives 16, which
            // formats as "10", so '1' is written.
            FillSpeedCommand((byte)string.Format("{0:X}", x)[0], (byte)string.Format("{0:X}", y)[0]);
        }

        protected override void BackLightOpen() 
        {
            FormatCommands(1);
        }

        protected override void BackLightClose() 
        {
            FormatCommands(1);
        }

        protected override void AuxiliaryOn(byte[] index) 
        {
            FormatCommands(1);
        }

        protected override void AuxiliaryOff(byte[] index) 
        {
            FormatCommands(1);
        }

        protected override void FocusFar() 
        {
            FormatCommands(1);
            data[12] = 0x33;
            data[13] = 0x34;
            data[14] = 0x30;
            data[15] = 0x30;
            data[16] = 0x45;
        }

        protected override void FocusNear() 
        {
            FormatCommands(1);
            data[12] = 0x33;
            data[13] = 0x34;
            data[14] = 0x30;
            data[15] = 0x30;
            data[16] = 0x41;
        }

        protected override void AutoScanOpen() 
        {
            FormatCommands(1);
            data[12] = 0x33;
            data[13] = 0x30;
            data[14] = 0x30;
            data[15] = 0x34;
            data[16] = 0x30;
        }

        protected override void AutoScanClose() 
        {
            FormatCommands(1);
            data[12] = 0x33;
            data[13] = 0x30;
            data[14] = 0x30;
            data[15] = 0x34;
            data[16] = 0x31;
        }

        /// <summary>
        /// Must run after FormatCommands, because that call replaces data.
        /// </summary>
        private void FillSpeedCommand(byte x, byte y)
        {
            data[15] = x;
            data[16] = y;
        }

        /// <summary>
        /// All eight directions write the same bytes at positions 12 and 13; only position 14
        /// selects the direction.
        /// </summary>
        private void FillDirectionCommand(Direction d)
        {
            switch (d)
            {
                case Direction.East:
                    data[12] = 0x32;
                    data[13] = 0x38;
                    data[14] = 0x43;
                    break;
                case Direction.West:
                    data[12] = 0x32;
                    data[13] = 0x38;
                    data[14] = 0x38;
                    break;
                case Direction.North:
                    data[12] = 0x32;
                    data[13] = 0x38;
                    data[14] = 0x41;
                    break;
                case Direction.South:
                    data[12] = 0x32;
                    data[13] = 0x38;
                    data[14] = 0x45;
                    break;
                case Direction.NorthEast:
                    data[12] = 0x32;
                    data[13] = 0x38;
                    data[14] = 0x42;
                    break;
                case Direction.NorthWest:
                    data[12] = 0x32;
                    data[13] = 0x38;
                    data[14] = 0x39;
                    break;
                case Direction.SouthEast:
                    data[12] = 0x32;
                    data[13] = 0x38;
                    data[14] = 0x44;
                    break;
                case Direction.SouthWest:
                    data[12] = 0x32;
                    data[13] = 0x38;
                    data[14] = 0x46;
                    break;
            }
        }

        /// <summary>
        /// Returns false and leaves data unchanged for a count outside 1 to 10; every call in this
        /// class passes 1. The length is 8 bytes per sub-command plus 10, so one sub-command gives
        /// 18 bytes: the header at 0 to 8, the sub-command prefix at 9 to 11, the caller's payload
        /// at 12 to 16 and the end marker at 17.
        /// </summary>
        private bool FormatCommands(byte number)
        {
            //Check command number
            if (number < minCmdNo || number > maxCmdNo)
            {
                return false;
            }

            char[] chars = null;
            
            //Total command length
            ProtocolLength = number * 8 + maxCmdNo;

            data = new byte[ProtocolLength];

            length = ProtocolLength;

            data[0] = Stx;
            //Command: Operation
            data[1] = 0x41;

            data[2] = 0x44;

            //String for device no.
            string str = string.Format("{0:D2}", Address);
            // Address becomes two decimal digit characters, so 5 gives '0','5'. A value of 100 or
            // more formats to three digits, and only the first two are kept.
            chars = str.ToCharArray();
            data[3] = (byte)chars[0];
            data[4] = (byte)chars[1];

            //Command separator
            data[5] = 0x3B;

            //Command: Camera device control
            data[6] = 0x47;
            data[7] = 0x43;

            //The number of commands
            data[8] = NCommands[number-1];

            //Sub-command
            for(int i = 0; i < number; i++)
            {
                //Sub-command separator
                data[9 + i * 8] = 0x3A;

                //Sub-command type: 09(Universal command)
                data[9 + i * 8 + 1] = 0x39;

                //Universal command type: 0 (PTZF)
                data[9 + i * 8 + 0x2] = 0x30;
            }

            //ETX(End)
            data[ProtocolLength-1] = Etx;

            return true;
        }

    }
}
