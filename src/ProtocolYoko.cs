/*
 * Encodes the Yoko protocol as fixed 6-byte frames, all written by FillCommand: camera address, a
 * fixed byte 0xF0, an opcode, two data bytes and an XOR checksum. A move frame drives only one
 * axis, so FreeMove reduces a diagonal to a single axis. FreeMove also records in _previousOpCode
 * and _stopCode which stop frame StopAction must send later. Pan/tilt takes precedence over zoom,
 * and a move with neither becomes a stop. Auto and manual iris and preset clearing throw
 * UnsupportedException.
 */
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("Yoko")]
    class ProtocolYoko : ProtocolBase
    {
        const int ProtocolLength = 6;
        const byte KeyBoardAddress = 0xF0;
        /// <summary>
        /// Opcode of the last pan, tilt or zoom move and the data byte that stops it, used by
        /// StopAction to build the matching stop.
        /// </summary>
        byte _previousOpCode;
        byte _stopCode;
        public ProtocolYoko()
        {
            Capabilities[PtzCapability.AutoFocus] = true;
            data = new byte[ProtocolLength];
            length = ProtocolLength;
        }
       
        protected override void Focus(FocusSubFunction subFunc)
        {            
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    FillCommand(0x26, 0x01, 0x00);
                    break;
                // Focus uses opcode 0x25 with data byte 0x01 for far, 0x00 for near and 0x04 for
                // stop.
                case FocusSubFunction.Far:
                    FillCommand(0x25, 0x01, 0x00);
                    break;
                case FocusSubFunction.Near:
                    FillCommand(0x25, 0x00, 0x00);
                    break;
                case FocusSubFunction.Stop:
                    FillCommand(0x25, 0x04, 0x00);
                    break;
            }
          
        }
    
        protected override void Iris(IrisSubFunction subFunc)
        {
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                case IrisSubFunction.Manual:
                    throw new UnsupportedException("YOKO doesn't support auto/manual iris command");                    

                case IrisSubFunction.Open:
                    // Iris uses opcode 0x23 with 0x02 to open, 0x03 to close and 0x05 to stop.
                    FillCommand(0x23, 0x02, 0x00);
                    break;
                case IrisSubFunction.Close:
                    FillCommand(0x23, 0x03, 0x00);
                    break;
                case IrisSubFunction.Stop:
                    FillCommand(0x23, 0x05, 0x00);
                    break;
            }
            
        }
    
        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            switch (subFunc)
            {
                case PresetSubFunction.Set:                    
                    // The preset index goes in the second data byte; set uses opcode 0x1D and go
                    // uses 0x11.
                    FillCommand(0x1D, 0x00, index);
                    break;

                case PresetSubFunction.Go:                   
                    FillCommand(0x11, 0x00, index);
                    break;

                case PresetSubFunction.Clear:
                    throw new UnsupportedException("YOKO doesn't support clear preset command");
            }
        }

        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem item = new FreeMoveItem(coordinates);  
            // Pan, Tilt
            if (item.PanTiltWay != Direction.Invalid)
            {
                Direction way = item.PanTiltWay;
                // Integer division scales speeds 0–63 to 1–6: 0 gives 1, 32 gives 32 * 6 / 64 + 1
                // = 4, and 63 gives 6. Larger inputs go higher, e.g. 255 gives 24.
                byte panSpeed = (byte)(coordinates[1] * 6 / 64 + 1);
                byte tiltSpeed = (byte)(coordinates[2] * 6 / 64 + 1);

                // A diagonal collapses to the axis with the larger scaled speed; e.g. pan 4 and
                // tilt 2 turn NorthEast into East.
                if (panSpeed >= tiltSpeed)
                {
                    // regards as moving horizontaly when pan speed equal to tilt speed
                    switch (way)
                    {
                        case Direction.NorthEast:
                        case Direction.SouthEast:
                            way = Direction.East;
                            break;
                        case Direction.NorthWest:
                        case Direction.SouthWest:
                            way = Direction.West;
                            break;
                    }
                }
                else
                {
                    // regards as moving vertically
                    switch (way)
                    {
                        case Direction.NorthEast:
                        case Direction.NorthWest:
                            way = Direction.North;
                            break;
                        case Direction.SouthEast:
                        case Direction.SouthWest:
                            way = Direction.South;
                            break;
                    }
                }

                // Opcode 0x18 takes the direction in the first data byte (0x00 east, 0x01 west,
                // 0x02 north, 0x03 south) and that axis's speed in the second.
                switch (way)
                {
                    case Direction.East:
                        FillCommand(0x18, 0x00, panSpeed);
                        // The stop uses the axis opcode, 0x13 for pan or 0x14 for tilt.
                        _previousOpCode = 0x13;
                        _stopCode = 0x00;
                        break;
                    case Direction.South:
                        FillCommand(0x18, 0x03, tiltSpeed);
                        _previousOpCode = 0x14;
                        _stopCode = 0x00;
                        break;
                    case Direction.West:
                        FillCommand(0x18, 0x01, panSpeed);
                        _previousOpCode = 0x13;
                        _stopCode = 0x00;
                        break;
                    case Direction.North:
                        FillCommand(0x18, 0x02, tiltSpeed);
                        _previousOpCode = 0x14;
                        _stopCode = 0x00;
                        break;
                }
            }

            else if (item.ZoomWay != Direction.Invalid)
            {
                // This branch is reached only when pan/tilt is Invalid, so zoom is ignored while
                // the camera pans or tilts.
                switch (item.ZoomWay)
                {
                    case Direction.ZoomIn:
                        FillCommand(0x24, 0x01, 0x00);
                        // The zoom stop uses opcode 0x24 with data byte 0x04.
                        _previousOpCode = 0x24;
                        _stopCode = 0x04;
                        break;
                    case Direction.ZoomOut:
                        FillCommand(0x24, 0x00, 0x00);
                        _previousOpCode = 0x24;
                        _stopCode = 0x04;
                        break;
                }
            }
            else
            {
                // With neither pan/tilt nor zoom requested, the stop frame for the last recorded
                // move is sent instead.
                StopAction();
            }
        }

        protected override void Initialize()
        {
            // Sends an all-zero opcode and data bytes, still addressed and checksummed.
            FillCommand(0x00, 0x00, 0x00);
        }

        protected override void StopAction()
        {          
            // _stopCode and the opcode set by the last move pick which motion stops; before any
            // move both are zero. Focus, iris and preset commands leave them as they are.
            FillCommand(_previousOpCode, _stopCode, 0x00);
        }

        private void FillCommand(byte opCode, byte data1, byte data2)
        {
            data[0] = Address;
            data[1] = KeyBoardAddress;
            data[2] = opCode;
            data[3] = data1;
            data[4] = data2;
            // XOR of bytes 0 to 4. Example: address 1 with focus far (0x25, 0x01, 0x00) gives 0x01
            // ^ 0xF0 ^ 0x25 ^ 0x01 ^ 0x00 = 0xD5.
            data[5] = PtzHelper.XorSum(data, 0, 5);
        }
    }
}
