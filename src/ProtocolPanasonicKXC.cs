/*
 * Maps PTZ requests to one-byte command codes placed in data[0] with length 1; stop is the
 * exception and packs a serialized list of two codes. Preset and iris are switched off in the
 * capabilities. Diagonal moves are reduced to a single axis, since only four direction codes are
 * used. Pan/tilt takes precedence over zoom, and a request with neither becomes a stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("Panasonic KXC")]
    internal class ProtocolPanasonicKXC:ProtocolBase
    {
        /// <summary>
        /// StopAction copies its serialized list into this 64-byte buffer without resizing, so that
        /// list must fit in 64 bytes.
        /// </summary>
        public ProtocolPanasonicKXC()
        {
            capabilities[PtzCapability.Preset] = false;
            capabilities[PtzCapability.Iris] = false;

            length = 1;
            data=new byte[64 * length];
        }

        /// <summary>
        /// Packs the single byte 4 as the initialization command.
        /// </summary>
        protected override void Initialize()
        {
            data[0] = 4;
            length = 1;
        }

        protected override void Focus(FocusSubFunction subFunc)
        {
            // Auto and manual write no code and leave data[0] as it was.
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    break;
                case FocusSubFunction.Far:
                    data[0] = 0x5B;
                    break;
                case FocusSubFunction.Near:
                    data[0] = 0x5C;
                    break;
                case FocusSubFunction.Stop:
                    data[0] = 0x5D;
                    break;
                default:
                    break;
            }
            length = 1;
        }

        protected override void StopAction()
        {
            // Builds two single-byte items, 0x4D then 0x4A, each with the value 10, and replaces
            // the start of data with their serialized form. data[0] is rewritten between the two
            // Add calls, so each item is created while data[0] holds its own code.
            List<DelayedCommandItem> list = new List<DelayedCommandItem>();
            data[0]=0x4D;//HU
            list.Add(new DelayedCommandItem(10, data, 1));
            data[0] = 0x4A;//HD
            list.Add(new DelayedCommandItem(10, data, 1));
            byte[] delayedCmd = DelayedCommandSerializer.Serialize(list);
            Array.Copy(delayedCmd, data, delayedCmd.Length);
            length = delayedCmd.Length;
        }

        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem move = new FreeMoveItem(coordinates);

            //0x40,LU
            //0x41,RU
            //0x42,LD
            //0x43,RD
            //0x45,LF
            //0x50,RG
            //0x4A,HD
            //0x4D,HU
            //0x4B,ZO
            //0x4C,ZI

            if (move.PanTiltWay != Direction.Invalid)
            {
                //Temporary: Convert diagonal to orthogona directions.
                Direction dir = move.PanTiltWay;
                int panspeed = move.PanSpeed;
                int tiltspeed = move.TiltSpeed;
                // Diagonals keep the axis with the larger speed, and ties go to pan: NorthEast
                // with pan 30 and tilt 40 becomes North, and with pan 40 and tilt 40 it becomes
                // East.
                switch (dir)
                {
                    case Direction.NorthEast:
                        if (panspeed >= tiltspeed)
                            dir = Direction.East;
                        else
                            dir = Direction.North;
                        break;
                    case Direction.NorthWest:
                        if (panspeed >= tiltspeed)
                            dir = Direction.West;
                        else
                            dir = Direction.North;
                        break;
                    case Direction.SouthEast:
                        if (panspeed >= tiltspeed)
                            dir = Direction.East;
                        else
                            dir = Direction.South;
                        break;
                    case Direction.SouthWest :
                        if (panspeed >= tiltspeed)
                            dir = Direction.West;
                        else
                            dir = Direction.South;
                        break;
                    default:
                        break;
                }

                // Any direction other than the four axes leaves data[0] unchanged.
                switch (dir)
                {                    
                    case Direction.East:
                        data[0] = 0x40;
                        break;
                    case Direction.West:                        
                        data[0] = 0x50;
                        break;
                    case Direction.North:                       
                        data[0] = 0x45;
                        
                        break;
                    case Direction.South:                        
                        data[0] = 0x55;               
                        
                        break;
                    default:
                        break;

                }
                length = 1;
            }
            else if (move.ZoomWay != Direction.Invalid)
            {
                // Zoom is handled only when no pan/tilt direction was given.
                switch (move.ZoomWay)
                {
                    case Direction.ZoomIn:                        
                        data[0] = 0x4C;
                        break;
                    case Direction.ZoomOut:                        
                        data[0] = 0x4B;
                        
                        break;
                    default:
                        break;
                }
                length = 1;
            }
            else
                StopAction();
        }
    }
}
