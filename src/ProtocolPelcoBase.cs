/*
 * Shared helpers for the two Pelco protocols: they turn directions into command bit codes and send
 * menu cursor moves as small FreeMove requests through Prepare.
 */
using System;
using ALDEREL.PTZ.Core.Output;

namespace ALDEREL.PTZ.Core
{
    internal abstract class ProtocolPelcoBase:ProtocolBase
    {

        //Pan and tilt commands
        private const byte NorthCode = 8;
        /// <summary>
        /// The pan/tilt codes are bit flags: East 2, West 4, North 8, South 16. Each diagonal is
        /// the sum of its two axes, so NorthEast is 8 + 2 = 10.
        /// </summary>
        private const byte WestCode = 4;
        private const byte SouthCode = 16;
        private const byte EastCode = 2;
        private const byte NorthWestCode = 12;
        private const byte NorthEastCode = 10;
        private const byte SouthWestCode = 20;
        private const byte SouthEastCode = 18;
        //Lens control commands
        private const byte ZoomInCode = 32;
        /// <summary>
        /// Zoom bits 32 and 64 sit above the pan/tilt bits, so FreeMove can OR a zoom code with a
        /// pan/tilt code in one byte.
        /// </summary>
        private const byte ZoomOutCode = 64;

        /// <summary>
        /// Returns 0 for Invalid and throws for any direction not listed, such as the zoom
        /// directions.
        /// </summary>
        protected byte FindPanTilt(Direction direction)
        {
            byte code = 0;
            switch (direction)
            {
                case Direction.Invalid:
                    break;
                case Direction.East:
                    code = EastCode;
                    break;
                case Direction.West:
                    code = WestCode;
                    break;
                case Direction.South:
                    code = SouthCode;
                    break;
                case Direction.North:
                    code = NorthCode;
                    break;
                case Direction.SouthWest:
                    code = SouthWestCode;
                    break;
                case Direction.SouthEast:
                    code = SouthEastCode;
                    break;
                case Direction.NorthWest:
                    code = NorthWestCode;
                    break;
                case Direction.NorthEast:
                    code = NorthEastCode;
                    break;
                default:
                    throw new System.Exception("Invalid direction code. ");
            }
            return code;
        }

        /// <summary>
        /// Returns 0 for Invalid and for any direction other than ZoomIn or ZoomOut; unlike
        /// FindPanTilt it does not throw.
        /// </summary>
        protected byte FindZoom(Direction direction)
        {
            byte code = 0;
            switch (direction)
            {
                case Direction.Invalid:
                    break;
                case Direction.ZoomIn:
                    code = ZoomInCode;
                    break;
                case Direction.ZoomOut:
                    code = ZoomOutCode;
                    break;                
            }
            return code;
        }

        /// <summary>
        /// Menu cursor moves are sent as a FreeMove of speed 0x20 on one axis and no zoom.
        /// </summary>
        protected void MenuLeft()
        {
            Prepare(PtzFunction.FreeMove, new byte[] { (byte)Direction.West, 0x20, 0x00, (byte)Direction.Invalid, 0x00 });
        }

        protected void MenuRight()
        {
            Prepare(PtzFunction.FreeMove, new byte[] { (byte)Direction.East, 0x20, 0x00, (byte)Direction.Invalid, 0x00 });
        }

        /// <summary>
        /// Up and down put the speed 0x20 in the third byte, while left and right put it in the
        /// second.
        /// </summary>
        protected void MenuUp()
        {
            Prepare(PtzFunction.FreeMove, new byte[] { (byte)Direction.North, 0x00, 0x20, (byte)Direction.Invalid, 0x00 });
        }

        protected void MenuDown()
        {
            Prepare(PtzFunction.FreeMove, new byte[] { (byte)Direction.South, 0x00, 0x20, (byte)Direction.Invalid, 0x00 });
        }

       
    }
}
