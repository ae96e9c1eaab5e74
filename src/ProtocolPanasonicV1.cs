/*
 * Builds framed ASCII commands for a camera protocol and allocates a new data array for each frame
 * it formats. FormatCommands lays out the header and one or more 8-byte blocks, each opening with
 * ":202". The operation methods then write a four-character code into the first block. For moves
 * and presets they also write a speed or index field into the second block. StopAction joins two
 * such frames through DelayedCommandSerializer. AUX switches one of two outputs.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("Panasonic WV")]
    internal class ProtocolPanasonicV1:ProtocolBase
    {
        /// <summary>
        /// Bounds for the block count accepted by FormatCommands, which indexes the ten-entry
        /// NCommands with it.
        /// </summary>
        private const int maxCmdNo = 10;
        private const int minCmdNo = 1;
        private const byte Stx = 0x02;
        private const byte Etx = 0x03;
        private const int MaxMoveSpeed = 8;
        /// <summary>
        /// Preset ignores indexes above 64 and leaves data as it was.
        /// </summary>
        private const int MaxPreset = 64;
        /// <summary>
        /// Frame length from the last FormatCommands call: 8 bytes per block plus 10 for header and
        /// ETX, so 18 for one block and 26 for two.
        /// </summary>
        private int ProtocolLength = 18;
       
        /// <summary>
        /// Byte placed at header offset 8, chosen by block count: entry 0 for one block, entry 1
        /// for two.
        /// </summary>
        private byte[] NCommands =new byte[] { 0x37, 0x46, 0x4E, 0x56, 0x5E, 0x66, 
        0x6E, 0x76, 0x7E, 0x28};

        /// <summary>
        /// Builds a default one-block frame so that data holds a valid frame before the first
        /// command.
        /// </summary>
        public ProtocolPanasonicV1()
        {

            AuxCount = 2;
            capabilities[PtzCapability.Aux] = true;

            FormatCommands(1);
        }


        /// <summary>
        /// Packs two frames in a delayed list. The first is a one-block "1224" frame, the code
        /// Focus uses for stop. The second is a two-block "1364" frame with speed digits '0','0'.
        /// If the serialized list is larger than the current buffer, data is reallocated to fit,
        /// and length becomes the serialized size.
        /// </summary>
        protected override void StopAction()
        {
            List<DelayedCommandItem> list = new List<DelayedCommandItem>();
            FillOneCommand("1224");
            list.Add(new DelayedCommandItem(10, data, length));

            FormatCommands(2);
            string stopCode = "1364";

            for (int i = 0; i < 4; i++)
            {
                data[13 + i] = (byte)stopCode[i];
            }
            FillSpeedCommand(0x30,0x30);
            list.Add(new DelayedCommandItem(10, data, length));
            byte[] delayedData=DelayedCommandSerializer.Serialize(list);
            if(delayedData.Length>data.Length)
            {
                data = new byte[delayedData.Length];
            }
            Array.Copy(delayedData, data,delayedData.Length);
            length = delayedData.Length;
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            if (index > MaxPreset)
                return;

            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    FormatCommands(2);
                    // Set writes code "19F0" in the first block and index+0x63 in hex in the
                    // second; index 5 gives 0x68, so the second block reads "2680".
                    int setindex = index + 0x63;
                    string indexSetHex = string.Format("{0:X2}", setindex);
                    char[] indexSet=indexSetHex.ToCharArray();
                    // Offsets 10 and 18 are the second byte of each block's ":202" prefix; Set
                    // changes both to '0'.
                    data[0+10] = 0x30;
                    data[4 + 9] = 0x31;
                    data[5 +9] = 0x39;
                    data[6 +9] = 0x46;
                    data[7 +9] = 0x30;
                    data[8 +10] = 0x30;
                    data[12 + 9] = 0x32;
                    data[13 + 9] = (byte)indexSet[0];
                    data[14 + 9] = (byte)indexSet[1];
                    data[15 + 9] = 0x30;
             
                    break;
                case PresetSubFunction.Go:
                   
                    FormatCommands(2);
                    // Go writes code "1400" with index-1 in hex; index 5 gives "04", so the second
                    // block reads "2040".
                    int goindex = index-1;
                    string indexGoHex = string.Format("{0:X2}", goindex);
                    char[] indexGo = indexGoHex.ToCharArray();
                    
                    data[4 + 9] = 0x31;
                    data[5 +9] = 0x34;
                    data[6 +9] = 0x30;
                    data[7 +9] = 0x30;
                    data[12 + 9] = 0x32;
                    data[13 + 9] = (byte)indexGo[0];
                    data[14 + 9] = (byte)indexGo[1];
                    data[15 + 9] = 0x30;
       
                    break;
                case PresetSubFunction.Clear:
                    // Clear uses a single block with code "1547".
                    FormatCommands(1);

                    data[4 + 9] = 0x31;
                    data[5 +9] = 0x35;
                    data[6 +9] = 0x34;
                    data[7 +9] = 0x37;

                    break;
                default:
                    break;
            }
        }

        protected override void Focus(FocusSubFunction subFunc)
        {
            // Auto and manual change nothing; far, near and stop are one-block codes that differ
            // only in the last character.
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    break;
                case FocusSubFunction.Far:
                    FillOneCommand("122A");
                    break;
                case FocusSubFunction.Near:
                    FillOneCommand("122E");
                    break;
                case FocusSubFunction.Stop:
                    FillOneCommand("1224");
                    break;
                default:
                    break;
            }
        }

        protected override void Iris(IrisSubFunction subFunc)
        {
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                case IrisSubFunction.Manual:
                    break;
                case IrisSubFunction.Open:
                    FillOneCommand("1002");
                    // Overwrites the '2' at offset 10, so iris frames begin their block with
                    // ":002".
                    data[10] = 0x30;
                   
                    break;
                case IrisSubFunction.Close:
                    FillOneCommand("1003");
                    data[10] = 0x30;
                  
                    break;
                case IrisSubFunction.Stop:
                    FillOneCommand("1004");
                    data[10] = 0x30;
                   
                    break;
                default:
                    break;
            }
        }

        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem move = new FreeMoveItem(coordinates);

            if (move.PanTiltWay != Direction.Invalid)
            {                
                // Two blocks: the direction code goes in the first and the speed digits in the
                // second.
                FormatCommands(2);
                // The direction is read straight from coordinates[0] rather than from the parsed
                // FreeMoveItem.
                Direction dir = (Direction) coordinates[0];
                // Speed is scaled to one digit: 8*speed/64 maps 0..63 onto 0..7, so 40 becomes 5
                // and is sent as '5'. Only the first character of the number is used.
                char[] panspeed=(8*coordinates[1]/64).ToString().ToCharArray();
                char[] tiltspeed = (8*coordinates[2]/64).ToString().ToCharArray();
                FillDirectionCommand(dir);
                FillSpeedCommand((byte)panspeed[0], (byte)tiltspeed[0]);

              
            }
            else if (move.ZoomWay != Direction.Invalid)
            {
                // Zoom is used only when no pan/tilt direction is given; in and out are the
                // one-block codes "1228" and "122C".
                if (move.ZoomWay == Direction.ZoomIn)
                {
                    FillOneCommand("1228");
                    
                }
                else if (move.ZoomWay == Direction.ZoomOut)
                {
                    FillOneCommand("122C");
                   
                }
            }
            else
                StopAction();
        }

        protected override void AUX(AuxSubFunction subFunc,int index)
        {
            // Base handling runs first. The code is "116" followed by 0x30+2*index for On and
            // 0x31+2*index for Off, so index 1 gives "1162" and "1163".
            base.AUX(subFunc,index);
            switch (subFunc)
            {
                case AuxSubFunction.On:
                    FormatCommands(1);
                    data[4 + 9] = 0x31;
                    data[5 + 9] = 0x31;
                    data[6 + 9] = 0x36;
                    data[7 + 9] = (byte) (0x30 + 2 * index);
                    break;
                case AuxSubFunction.Off:
                    FormatCommands(1);
                    data[4 + 9] = 0x31;
                    data[5 + 9] = 0x31;
                    data[6 + 9] = 0x36;
                    data[7 + 9] = (byte) (0x31 + 2 * index);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the second block's code area, offsets 21 to 24, as '2', the pan digit, the tilt
        /// digit, then '0'. It needs a frame of at least two blocks.
        /// </summary>
        private void FillSpeedCommand(byte x,byte y )
        {
            data[12 + 9] = 0x32;
            data[13 + 9] = x;
            data[14 + 9] = y;
            data[15 + 9] = 0x30;
        }

        /// <summary>
        /// Writes a four-character direction code into the first block at offsets 13 to 16; the
        /// codes run from "1368" to "136F" by direction.
        /// </summary>
        private void FillDirectionCommand(Direction d)
        {
            string direction=null;
            switch (d)
            {
                case Direction.East:
                    //02 41 44 30 31 3B 46 44 36 43 03 02 3A 32 30 30 30 00 00 00 00 2B 31 33 36 43 3A 30 33 30 30 03
                    direction = "136C";
                    break;
                case Direction.West:
                   //02 41 44 30 31 3B 46 44 36 38 03 02 3A 32 30 30 30 00 00 00 00 2B 31 33 36 38 3A 30 33 30 30
                    direction = "1368";
                    break;
                case Direction.North:
                    direction = "136A";
                    break;
                case Direction.South:
                    //0xFD,0x4E,0x03  20,20,20,20, NUL NUL NUL NUL +136E
                    
                    direction = "136E";
                    break;
                case Direction.NorthEast:
                    //02 41 44 30 31 3B 46 44 34 45 03 02 3A 32 30 30 30 00 00 00 00 2B 31 33 36 42 3A 30 33 30 30
                    direction = "136B";
                    break;
                case Direction.NorthWest:
                    direction = "1369";
                    break;
                case Direction.SouthEast:                   
                    direction = "136D";
                    break;
                case Direction.SouthWest:
                    direction = "136F";
                    break;
                default:
                    break;
            }
            for (int i = 0; i < 4; i++)
            {
                data[13 + i ] = (byte)direction[i];              
            }
        }
              
        /// <summary>
        /// Resets data to a fresh one-block frame and writes the four-character code into offsets
        /// 13 to 16.
        /// </summary>
        private void FillOneCommand(string code)
        {
            FormatCommands(1);
            for (int i = 0; i < 4; i++)
            {
                data[13 + i] = (byte) code[i];
            }
        }

        /// <summary>
        /// Allocates a new frame for the given block count and fills the header and block prefixes;
        /// out-of-range counts return false and leave data untouched. Example: number 1 gives 18
        /// bytes, with the header in 0 to 8, ":202" in 9 to 12, the code area 13 to 16 still zero
        /// and ETX at 17.
        /// </summary>
        private bool FormatCommands(byte number)
        {
            if (number < minCmdNo || number > maxCmdNo)
                return false;
            ProtocolLength = (number*8 +10);
            data = new byte[ProtocolLength];
            length = ProtocolLength;
            data[0] = Stx;
            data[1] = 0x41;
            data[2] = 0x44;
            // The address is written as two decimal digits, so 7 becomes "07".
            string address = string.Format("{0:D2}",Address);
            char[] addr = address.ToCharArray();
            data[3] = (byte)addr[0];
            data[4] = (byte)addr[1];
            data[5] = 0x3B;
            data[6] = 0x47;
            data[7] = 0x43;
            data[8] = NCommands[number -1];
           
            for (int i = 0; i < number; i++)
            {
                data[9 + i * 8] = 0x3A;
                data[9 + i * 8 + 1] = 0x32;
                data[9 + i * 8 + 2] = 0x30;
                data[9 + i * 8 + 3] = 0x32;
            }

            data[ProtocolLength - 1] = Etx;
            return true;
        }
    }
}
