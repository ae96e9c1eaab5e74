/*
 * Bundles a delay value, a byte command and its length into one item.
 */
using System;

namespace ALDEREL.PTZ.Core
{
    public class DelayedCommandItem
    {
        int delayTime;

        public int DelayTime
        {
            get { return delayTime; }
            set { delayTime = value; }

        }
        byte[] command;

        public byte[] Command
        {
            get { return command; }
            set { command = value; }
        }
        int length;

        public int Length
        {
            get { return length; }
            set { length = value; }
        }

        /// <summary>
        /// Leaves Command null and both numbers zero.
        /// </summary>
        public DelayedCommandItem()
        { }

        /// <summary>
        /// Copies the first length bytes into a new array, so later edits to the caller's buffer
        /// leave Command unchanged; an 8-byte buffer with length 3 gives a 3-byte Command.
        /// </summary>
        public DelayedCommandItem(int delay, byte[] command, int length)
        {
            DelayTime = delay;
            Command = new byte[length];
            Length = length;
            Array.Copy(command, Command, length);
        }
    }
}
