/*
 * Builds the fixed 9-byte frames of the Samsung camera protocol in the inherited data buffer. Each
 * command method calls FillCommand to write the start byte, a zero command byte and the camera
 * address into bytes 0 to 2. It then fills bytes 3 to 7 with the command group and its arguments
 * and, unless it throws, ends with SetCheckNum, which writes the checksum into byte 8. SetCheckNum
 * sums bytes already in the buffer, so it must run last: a byte written after it would leave a
 * stale checksum. Auto and manual focus and iris are rejected with UnsupportedException.
 */
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("Samsung")]
    class ProtocolSamsung : ProtocolBase
    {
        /// <summary>
        /// Nine bytes: start byte, command byte, address, five payload bytes and the checksum. The
        /// constructor sizes both data and length from this value.
        /// </summary>
        const int ProtocolLength = 9;
        /// <summary>
        /// Pan and tilt bits for byte 5 of a move are West 0x01, East 0x02, North 0x04 and South
        /// 0x08. Each diagonal is the OR of its two axes, e.g. NorthWest 0x05 = 0x04 | 0x01 and
        /// SouthEast 0x0A = 0x08 | 0x02.
        /// </summary>
        const byte NorthCode = 0x04;
        const byte SouthCode = 0x08;
        const byte WestCode = 0x01;
        const byte EastCode = 0x02;
        const byte NorthWestCode = 0x05;
        const byte NorthEastCode = 0x06;
        const byte SouthWestCode = 0x09;
        const byte SouthEastCode = 0x0A;   
        const string unsupportedInfo = "Samsung protocol doesn't support this operation. ";

        public ProtocolSamsung()
        {
            Capabilities[PtzCapability.AutoFocus] = true;
            Capabilities[PtzCapability.ClearPreset] = true;
            Capabilities[PtzCapability.MenuOpeartion] = true;
            Capabilities[PtzCapability.AutoFocus] = false;
            Capabilities[PtzCapability.AutoIris] = false;
            // The buffer is allocated once and reused by every command, so each method has to
            // rewrite every byte the frame relies on.
            data = new byte[ProtocolLength];
            length = ProtocolLength;
        }
     
        protected override void StopAction()
        {
            FillCommand();
            // A move frame (group 0x01) with no zoom bit, no direction and zero speeds; this is
            // how the protocol stops motion.
            data[3] = 0x01;
            data[4] = 0x00; 
            data[5] = 0x00; 
            data[6] = 0x00; 
            data[7] = 0x00; 
            SetCheckNum();
        }

        protected override void Menu(MenuSubFunction subFunc)
        {            
          FillCommand();
          // Group 0x03 carries both menu and preset commands, and both fill bytes 6 and 7 with
          // 0xFF.
          data[3] = 0x03;          
          switch (subFunc)
          {
              case MenuSubFunction.Open:
                // Open and Close share sub-command 0x17 and differ only in byte 5: 0x01 opens and
                // 0x00 closes.
                data[4] = 0x17; 
                data[5] = 0x01; 
                break;
              case MenuSubFunction.Close:
                data[4] = 0x17; 
                data[5] = 0x00; 
                break;
              case MenuSubFunction.CursorUp:
                // Cursor moves put their sub-command in byte 4 and 0xFF in byte 5.
                data[4] = 0x03; 
                data[5] = 0xff; 
                break;
              case MenuSubFunction.CursorDown:
                data[4] = 0x09; 
                data[5] = 0xff; 
                break;
              case MenuSubFunction.CursorLeft:
                data[4] = 0x05; 
                data[5] = 0xff; 
                break;
              case MenuSubFunction.CursorRight:
                data[4] = 0x07; 
                data[5] = 0xff; 
                break;              
          }
          data[6] = 0xff; 
          data[7] = 0xff; 
          SetCheckNum();
        }

        protected override void Focus(FocusSubFunction subFunc)
        {
            FillCommand();
            // Focus uses the same group 0x01 as moves, with the focus code in byte 4. Focus Stop
            // therefore produces exactly the frame that StopAction sends.
            data[3] = 0x01;          
            switch(subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                throw new UnsupportedException("Samsung doesn't support auto/manual focus command");

                case FocusSubFunction.Far:
                    data[4] = 0x01;
                    break;
                case FocusSubFunction.Near:
                    data[4] = 0x02;
                    break;
                case FocusSubFunction.Stop:
                    data[4] = 0x00;
                    break;
            }
            data[5] = 0x00; 
            data[6] = 0x00; 
            data[7] = 0x00; 
            SetCheckNum();
        }

        protected override void Iris(IrisSubFunction subFunc)
        {
            FillCommand();
            // Open (0x08) and Close (0x10) share byte 4 of group 0x01 with the focus codes 0x01
            // and 0x02 and the zoom bits 0x20 and 0x40 used elsewhere.
            data[3] = 0x01;          
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                case IrisSubFunction.Manual:
                    throw new UnsupportedException("Samsung doesn't support auto/manual iris command");                    

                case IrisSubFunction.Open:
                    data[4] = 0x08;
                    break;
                case IrisSubFunction.Close:
                    data[4] = 0x10;
                    break;
                case IrisSubFunction.Stop:
                    data[4] = 0x00;
                    break;
            }            
            data[5] = 0x00; 
            data[6] = 0x00; 
            data[7] = 0x00; 
            SetCheckNum();
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            FillCommand();
            data[3] = 0x03;          
            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    data[4] = 0x50; 
                    break;
                case PresetSubFunction.Go:
                    data[4] = 0x19; 
                    break;
                case PresetSubFunction.Clear:
                    data[4] = 0x51; 
                    break;                
            }            
            // The preset index is copied into byte 5 unchanged.
            data[5] = index;
            data[6] = 0xff; 
            data[7] = 0xff; 
            SetCheckNum(); 
        }

        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem item = new FreeMoveItem(coordinates);
            FillCommand();
            data[3] = 0x01;
            // Byte 4 takes only the zoom code and byte 5 only the direction code; e.g. ZoomIn with
            // NorthEast gives 0x20 and 0x06. Pan and tilt speeds are copied without scaling.
            data[4] = FindZoom(item.ZoomWay);
            data[5] = FindDirection(item.PanTiltWay);

            data[6] = item.PanSpeed;  
            data[7] = item.TiltSpeed;

            SetCheckNum();
        }

        private void FillCommand()
        {
            data[0] = 0xa0;//STX
	        data[1] = 0x00;//Command 1(identification command)
            data[2] = address;//Camera number: 1~255 (249~255: Command Protocol) 
        }

        private void SetCheckNum()
        {            
            // Sums bytes 1 to 7, because the end index data.Length - 1 = 8 is exclusive; this
            // skips the start byte and the checksum slot. It keeps the low 8 bits and stores 0xFF
            // minus that. Example: StopAction for address 1 sums 0x00 + 0x01 + 0x01 = 2, so byte 8
            // becomes 0xFD.
            data[8] = PtzHelper.AddSum(data,1,data.Length-1,0xff);           
            data[8] = (byte)(0xff - data[8]);
        }

        private byte FindDirection(Direction direction)
        {
            // Directions without a case, such as Invalid or the zoom values, leave 0, which means
            // no pan or tilt.
            byte dirCode = 0;
            switch(direction)
            {
                case Direction.East:
                    dirCode = EastCode;
                    break;
                case Direction.West:
                    dirCode = WestCode;
                    break;
                case Direction.South:
                    dirCode = SouthCode;
                    break;
                case Direction.North:
                    dirCode = NorthCode;
                    break;
                case Direction.SouthWest:
                    dirCode = SouthWestCode;
                    break;
                case Direction.SouthEast:
                    dirCode = SouthEastCode;
                    break;
                case Direction.NorthWest:
                    dirCode = NorthWestCode;
                    break;
                case Direction.NorthEast:
                    dirCode = NorthEastCode;
                    break;
            }
            return dirCode;
        }
  
        private byte FindZoom(Direction way)
        {
            // Invalid and every non-zoom direction return 0, so byte 4 then carries no zoom bit.
            byte zoomCode = 0;
            switch (way)
            {
                case Direction.Invalid:
                    break;
                case Direction.ZoomIn:
                    zoomCode = 0x20;
                    break;
                case Direction.ZoomOut:
                    zoomCode = 0x40;
                    break;
            }
            return zoomCode;
        }
    }
}
