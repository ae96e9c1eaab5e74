/*
 * Defines the exception thrown for a malformed parameter array, and FreeMoveItem, a read-only view
 * over a five-byte free-move array. Bytes 0 and 3 hold the pan/tilt and zoom directions, and bytes
 * 1, 2 and 4 hold the pan, tilt and zoom speeds.
 */
using System;

namespace ALDEREL.PTZ.Core
{
    class ParameterFailureException : System.Exception
    {
        public ParameterFailureException(string value)
            : base(value)
        {
        }
    }

    class FreeMoveItem
    {
        private byte[] paramList;
        public FreeMoveItem(byte[] paramList)
        {
            if (paramList.Length != 5)
            {
                throw new ParameterFailureException("Param list should have a length of 5.");
            }
            // The array is kept by reference, so later changes made by the caller show through the
            // properties.
            this.paramList = paramList;
        }

        public Direction PanTiltWay { get { return (Direction)(paramList[0]); } }

        public Direction ZoomWay { get { return (Direction)(paramList[3]); } }

        public byte PanSpeed { get { return paramList[1]; } }

        public byte TiltSpeed { get { return paramList[2]; } }

        public byte ZoomSpeed { get { return paramList[4]; } }
    }
}
