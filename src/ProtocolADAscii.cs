/*
 * Drives a camera with short ASCII commands. Each operation builds a text command from an optional
 * number (an address, index or speed step) and a two-letter code. PackCommand copies the
 * characters into the data buffer and sets Length. A stop is sent by setting Length to zero rather
 * than by a stop code. The constructor marks the protocol repeatable at a rate of 66 and enables
 * eight aux outputs, and operations it cannot do throw UnsupportedException.
 */
using System;
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
	[DisplayName("AD ASCII")]
    class ProtocolADAscii : ProtocolBase
    {
        /// <summary>
        /// The longest command, a diagonal with zoom such as "2Ra2UaWa", has 8 characters.
        /// </summary>
        private const int ProtocolLength = 8;
        private const string unsupportedInfo = "AD ASCII protocol doesn't support this operation. ";
        private const string EastCode = "Ra";
        private const string WestCode = "La";
        private const string NorthCode = "Ua";
        private const string SouthCode = "Da";
        private const int RepeatRate = 66;

        #region Construction
        public ProtocolADAscii()
        {
            this.AuxCount = 8;

            this.Capabilities[PtzCapability.Aux] = true;
            this.repeatable = true;
            this.rate = RepeatRate;
            // Commands must fit in these 8 bytes, because PackCommand writes one byte per
            // character without checking the buffer size.
            this.data = new byte[ProtocolLength];
        }

        #endregion

        #region command
        protected override void SelectCamera()
        {
            // Example: address 12 gives "12#a".
            string command = string.Format("{0}#a", this.Address);
            PackCommand(command);
        }

        protected override void Iris(IrisSubFunction subFunc)
        {
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                case IrisSubFunction.Manual:
                    throw new UnsupportedException("AD ASCII doesn't support auto/manual iris command");
                case IrisSubFunction.Open:
                    PackCommand("Oa");
                    break;
                case IrisSubFunction.Close:
                    PackCommand("Ca");
                    break;
                case IrisSubFunction.Stop:
                    // Stop sends nothing, so the repeated open or close command ends.
                    this.Length = 0;
                    break;
            }
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            string command;
            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    // Set stores a preset as the index followed by "^a", and Go recalls it with a
                    // backslash and "a". For example, index 5 gives "5^a" to set it.
                    command = string.Format("{0}^a", index);
                    PackCommand(command);
                    break;
                case PresetSubFunction.Go:
                    command = string.Format("{0}\\a", index);
                    PackCommand(command);
                    break;
                case PresetSubFunction.Clear:
                    throw new UnsupportedException(unsupportedInfo);
                // Any other value leaves data and Length as the previous command left them.
                default:
                    break;
            }
        }
        protected override void Focus(FocusSubFunction subFunc)
        {
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    throw new UnsupportedException("AD ASCII doesn't support auto/manual focus command");
                case FocusSubFunction.Far:
                    PackCommand("Fa");
                    break;
                case FocusSubFunction.Near:
                    PackCommand("Na");
                    break;
                case FocusSubFunction.Stop:
                    this.Length = 0;
                    break;
            }
        }
        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem free = new FreeMoveItem(coordinates);
            // Pan/tilt and zoom are concatenated into one string; a diagonal plus zoom can reach 8
            // characters.
            string command = "";

            // A single direction uses the speed of its own axis. A diagonal appends the pan part
            // first, then the tilt part, each with its own speed; for example, NorthEast with pan
            // 20 and tilt 60 gives "2RaUa".
            switch (free.PanTiltWay)
            {
                case Direction.East:
                case Direction.West:
                    command += GetMoveCommand(free.PanTiltWay, free.PanSpeed);
                    break;

                case Direction.South:
                case Direction.North:
                    command += GetMoveCommand(free.PanTiltWay, free.TiltSpeed);
                    break;

                case Direction.SouthEast:
                    command += GetMoveCommand(Direction.East, free.PanSpeed);
                    command += GetMoveCommand(Direction.South, free.TiltSpeed);
                    break;

                case Direction.SouthWest:
                    command += GetMoveCommand(Direction.West, free.PanSpeed);
                    command += GetMoveCommand(Direction.South, free.TiltSpeed);
                    break;

                case Direction.NorthEast:
                    command += GetMoveCommand(Direction.East, free.PanSpeed);
                    command += GetMoveCommand(Direction.North, free.TiltSpeed);
                    break;

                case Direction.NorthWest:
                    command += GetMoveCommand(Direction.West, free.PanSpeed);
                    command += GetMoveCommand(Direction.North, free.TiltSpeed);
                    break;
            }

            // Zoom is appended only for ZoomIn or ZoomOut. If both parts are empty, the command is
            // empty and Length becomes 0.
            switch (free.ZoomWay)
            {
                case Direction.ZoomIn:
                case Direction.ZoomOut:
                    command += GetMoveCommand(free.ZoomWay, free.ZoomSpeed);
                    break;
            }

            PackCommand(command);
        }

        /// <summary>
        /// Turns one direction and a speed into its code. Zoom gives a fixed code whatever the
        /// speed, while the four axis directions give a speed-step prefix followed by a two-letter
        /// code. Invalid gives an empty string.
        /// </summary>
        private string GetMoveCommand(Direction d, int speed)
        {
            string command = "";

            if( d == Direction.Invalid ) 
				return "";

            // Speeds are grouped in steps of 8. Speed 20 gives step 2 and "2Ra" for East. Speed 56
            // or more gives step 7 or higher, which drops the prefix and sends the bare code.
            byte step = (byte)(speed / 8);
            string oneSpeedCommand = "";
            switch (d)
            {
                case Direction.ZoomIn:
                    command = "Wa";
                    break;

                case Direction.ZoomOut:
                    command = "Ta";
                    break;

                case Direction.East:
                    oneSpeedCommand = EastCode;
                    break;

                case Direction.West:
                    oneSpeedCommand = WestCode;
                    break;

                case Direction.South:
                    oneSpeedCommand = SouthCode;
                    break;

                case Direction.North:
                    oneSpeedCommand = NorthCode;
                    break;
            }
            if (oneSpeedCommand.Length > 0)
            {
                if (step < 7)
                {
                    command = string.Format("{0}{1}", step, oneSpeedCommand);
                }
                else
                {
                    command = oneSpeedCommand;
                }
            }

            return command;
        }

        protected override void StopAction()
        {
            this.Length = 0;
        }

        protected override void AUX(AuxSubFunction subFunc, int index)
        {
            // base.AUX runs first with the same arguments, before anything is packed, so if it
            // throws nothing is written here.
            base.AUX(subFunc, index);
            string command;

            switch (subFunc)
            {
                case AuxSubFunction.On:
                    // Index 3 gives "3Aa" to switch the output on and "3Ba" to switch it off.
                    command = string.Format("{0}Aa",index );
                    PackCommand(command);
                    break;

                case AuxSubFunction.Off:
                    command = string.Format("{0}Ba", index);
                    PackCommand(command);
                    break;
            }



        }

        /// <summary>
        /// Each character is copied as its low byte, so only ASCII text survives intact. Bytes past
        /// Length keep whatever an earlier command left there.
        /// </summary>
        private void PackCommand(string cmd)
        {
            char[] ch = cmd.ToCharArray();

            for (int i = 0; i < ch.Length; i++)
            {
                this.data[i] = (byte)ch[i];
            }

            this.Length = cmd.Length;

            // Every packed command is also echoed to the console.
            Console.WriteLine("Command = '{0}'", cmd);
        }
        #endregion
    }
}
