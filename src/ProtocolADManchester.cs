/*
 * Encodes camera operations as two-byte codes whose spare bits carry the camera address, which
 * AssignAddress ORs in after the operation code is placed. Presets 8 and up need four bytes, with
 * the second pair carrying the shot number through AssignShot. FreeMove builds one code per axis
 * with PackPanTilt and PackZoom, wraps them as DelayedCommandItem entries and stores the
 * serialized list in the data buffer. Stop operations send nothing and leave length at 0. The
 * protocol is marked repeatable at a rate of 66 with three aux outputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("AD Manchester")]
    class ProtocolADManchester : ProtocolBase
    {
        private const int ProtocolLength = 64;
        private const int RepeatRate = 66;

        #region Construction
        public ProtocolADManchester()
        {
            this.capabilities[PtzCapability.Aux] = true;
            this.AuxCount = 3;
            this.repeatable = true;
            rate = RepeatRate;
            // 64 bytes hold the largest FreeMove result. With the 32-bit fields Deserialize
            // expects, three two-byte items serialize to 8 + 3 × 10, which is 38 bytes.
            data = new byte[ProtocolLength];
            this.Capabilities[PtzCapability.Aux] = true;
        }
        #endregion

        #region Operation
        protected override void Focus(FocusSubFunction subFunc)
        {
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    throw new UnsupportedException("AD-Manchester doesn't support auto/manual focus command.");
                case FocusSubFunction.Far:
                    data[0] = 0x84;
                    data[1] = 0;
                    AssignAddress(data, ConvertAddress());
                    // The second byte is set to zero first so that AssignAddress can OR the
                    // address bits into it.
                    length = 2;
                    break;
                case FocusSubFunction.Near:
                    data[0] = 0x8A;
                    data[1] = 0;
                    AssignAddress(data, ConvertAddress());
                    length = 2;
                    break;
                case FocusSubFunction.Stop:
                    length = 0;
                    break;
            }
        }

        protected override void Iris(IrisSubFunction subFunc)
        {
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                case IrisSubFunction.Manual:
                    throw new Exception("AD-Manchester doesn't support auto/manual iris command. ");
                case IrisSubFunction.Open:
                    data[0] = 0x82;
                    data[1] = 0;
                    AssignAddress(data, ConvertAddress());
                    length = 2;
                    break;
                case IrisSubFunction.Close:
                    data[0] = 0x88;
                    data[1] = 0;
                    AssignAddress(data, ConvertAddress());
                    length = 2;
                    break;
                case IrisSubFunction.Stop:
                    length = 0;
                    break;
            }
        }

        protected override void AUX(AuxSubFunction subFunc, int index)
        {
            base.AUX(subFunc, index);

            switch (subFunc)
            {
                case AuxSubFunction.On:
                    // Each aux output uses two bytes from the table, so index must be 0 to 2.
                    data[0] = AuxOnCodes[2 * index];
                    data[1] = AuxOnCodes[2 * index + 1];
                    break;
                case AuxSubFunction.Off:
                    data[0] = AuxOffCodes[2 * index];
                    data[1] = AuxOffCodes[2 * index + 1];
                    break;
            }

            // The address is ORed onto the table codes afterwards. For example, On for index 1
            // starts from 0x9A and 0x00 before the address bits are added.
            AssignAddress(data, ConvertAddress());
            length = 2;
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    // Presets 0 to 7 fit the one-pair form, with the index shifted into bits 1 to
                    // 3. Set for index 3 gives 0xB0 | 6, which is 0xB6, and Go gives 0xA6.
                    if (index < 8)
                    {
                        data[0] = (byte)(0xB0 | (index<<1));
                        data[1] = 0;

                        AssignAddress(data, ConvertAddress());
                        length = 2;
                    }
                    else
                    {
                        // Higher presets use two pairs: a fixed lead pair that carries the
                        // address, then a pair that carries the shot number, counted from 0 at
                        // preset 8. Example: address 37 turns 0xAE, 0x04 into 0xAF, 0x2C. Preset
                        // 10 gives shot 2, so data[3] becomes 0x04 | 0x10, which is 0x14.
                        data[0] = 0xAE;
                        data[1] = 0x04;

                        AssignAddress(data, ConvertAddress());

                        data[2] = 0xBE;
                        data[3] = 0x04;

                        AssignShot(index - 8);

                        length = 4;
                    }
                    break;
                case PresetSubFunction.Go:
                    if (index < 8)
                    {
                        data[0] = (byte)(0xA0 | (index<<1));
                        data[1] = 0;

                        AssignAddress(data, ConvertAddress());
                        length = 2;
                    }
                    else
                    {
                        data[0] = 0x8E;
                        data[1] = 0x04;

                        AssignAddress(data, ConvertAddress());

                        data[2] = 0x9E;
                        data[3] = 0x04;

                        AssignShot(index - 8);

                        length = 4;
                    }
                    break;
                case PresetSubFunction.Clear:
                    throw new UnsupportedException("AD-Manchester doesn't support clear preset command.");
            }
        }

        /// <summary>
        /// Pan and tilt are queued as separate items so the serialized sequence sends one after the
        /// other, each after RepeatRate.
        /// </summary>
        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem free = new FreeMoveItem(coordinates);
            List<DelayedCommandItem> commands = new List<DelayedCommandItem>();

            // PackPanTilt is called twice, once with only the pan speed and once with only the
            // tilt speed, with -1 marking the unused one. A single direction yields one code and a
            // null for the other axis, while a diagonal yields a pan code and then a tilt code.
            if (free.PanTiltWay != Direction.Invalid)
            {
                byte[] panTiltCommand = this.PackPanTilt(free.PanTiltWay, free.PanSpeed, -1);
                if (panTiltCommand != null)
                {
                    commands.Add(new DelayedCommandItem(RepeatRate, panTiltCommand, panTiltCommand.Length));
                }

                panTiltCommand = PackPanTilt(free.PanTiltWay, -1, free.TiltSpeed);
                if (panTiltCommand != null)
                {
                    commands.Add(new DelayedCommandItem(RepeatRate, panTiltCommand, panTiltCommand.Length));
                }
            }

            if (free.ZoomWay != Direction.Invalid)
            {
                byte[] zoomCommand = PackZoom(free.ZoomWay, free.ZoomSpeed);
                if (zoomCommand != null)
                {
                    commands.Add(new DelayedCommandItem(RepeatRate, zoomCommand, zoomCommand.Length));
                }
            }

            // If no code was built, length stays 0 and nothing is sent. Otherwise data starts with
            // DelayedCommandTag and length is the serialized size.
            if (commands.Count > 0)
            {
                byte[] cmd = DelayedCommandSerializer.Serialize(commands);
                Array.Copy(cmd, data, cmd.Length);
                this.length = cmd.Length;
            }
            else
            {
                this.length = 0;
            }
        }

        /// <summary>
        /// Each direction table holds eight two-byte pairs, indexed by (speed - 1) / 8, so speeds 0
        /// to 64 select pairs 0 to 7. The address bits are ORed in later.
        /// </summary>
        private static readonly byte[] eastCodes = {0xB0, 0x04, 0xB2, 0x04, 0xB4, 0x04, 0xB6, 0x04,0xB8,0x04,0xBA,0x04,0xBC,0x04, 0x92,0x00};
	    private static readonly byte[] westCodes = {0xA0, 0x04, 0xA2, 0x04, 0xA4, 0x04, 0xA6, 0x04,0xA8,0x04,0xAA,0x04,0xAC,0x04, 0x8e,0x00};
	    private static readonly byte[] northCodes = {0x90, 0x04, 0x92, 0x04, 0x94, 0x04, 0x96, 0x04,0x98,0x04,0x9A,0x04,0x9C,0x04, 0x90,0x00};
	    private static readonly byte[] southCodes = {0x80, 0x04, 0x82, 0x04, 0x84, 0x04, 0x86, 0x04,0x88,0x04,0x8A,0x04,0x8C,0x04, 0x80,0x00};
        /// <summary>
        /// The aux tables hold one pair per output, for indexes 0 to 2.
        /// </summary>
        private static readonly byte[] AuxOffCodes = {0x94, 0x00, 0x98, 0x00, 0x9C, 0x00};
	    private static readonly byte[] AuxOnCodes = {0x96, 0x00, 0x9A, 0x00, 0x9E, 0x00};

        /// <summary>
        /// Reduces a diagonal to one axis by comparing the two speeds. With tiltSpeed -1 the pan
        /// side wins, since any byte speed is at least -1, and with panSpeed -1 the tilt side wins.
        /// An axis whose speed is -1 returns null.
        /// </summary>
        private byte[] PackPanTilt(Direction way, int panSpeed, int tiltSpeed)
        {
            byte[] commands = new byte[2];

            switch (way)
            {
                case Direction.NorthEast:
                    way = panSpeed >= tiltSpeed ? Direction.East : Direction.North;
                    break;
                case Direction.NorthWest:
                    way = panSpeed >= tiltSpeed ? Direction.West : Direction.North;
                    break;
                case Direction.SouthEast:
                    way = panSpeed >= tiltSpeed ? Direction.East : Direction.South;
                    break;
                case Direction.SouthWest:
                    way = panSpeed >= tiltSpeed ? Direction.West : Direction.South;
                    break;
            }

            if ((way == Direction.West || way == Direction.East) && panSpeed == -1)
            {
                return null;
            }
            else if ((way == Direction.North || way == Direction.South) && tiltSpeed == -1)
            {
                return null;
            }
            else
            {
                // Both speeds are scaled even when one is -1. C# integer division truncates toward
                // zero, so -1 gives (-2) / 8, which is 0, and stays in range. Example: pan speed
                // 20 gives 19 / 8, which is 2, selecting eastCodes[4] and eastCodes[5].
                panSpeed = (panSpeed -= 1) / 8;
                tiltSpeed = (tiltSpeed -= 1) / 8;

                switch (way)
                {
                    case Direction.East:
                        commands[0] = eastCodes[2 * panSpeed];
                        commands[1] = eastCodes[2 * panSpeed + 1];
                        break;
                    case Direction.West:
                        commands[0] = westCodes[2 * panSpeed];
                        commands[1] = westCodes[2 * panSpeed + 1];
                        break;
                    case Direction.North:
                        commands[0] = northCodes[2 * tiltSpeed];
                        commands[1] = northCodes[2 * tiltSpeed + 1];
                        break;
                    case Direction.South:
                        commands[0] = southCodes[2 * tiltSpeed];
                        commands[1] = southCodes[2 * tiltSpeed + 1];
                        break;
                }

                AssignAddress(commands, ConvertAddress());

                return commands;
            }
        }

        /// <summary>
        /// Each zoom direction has one fixed code pair. The method also sets this.length to 2,
        /// which FreeMove then replaces with the serialized size.
        /// </summary>
        private byte[] PackZoom(Direction direction, byte speed)
        {
            byte[] commands = new byte[2];

            switch (direction)
            {
                case Direction.ZoomIn:
                    commands[0] = 0x86;
                    commands[1] = 0;
                    break;
                case Direction.ZoomOut:
                    commands[0] = 0x8C;
                    commands[1] = 0;
                    break;
            }

            AssignAddress(commands, ConvertAddress());

            this.length = 2;

            return commands;
        }

        protected override void StopAction()
        {
            length = 0;
        }

        /// <summary>
        /// The address goes to AssignAddress unchanged.
        /// </summary>
        protected override byte ConvertAddress()
        {
            return this.Address;
        }

        /// <summary>
        /// ORs the bits above the low five of the address into the first byte, and the low five
        /// bits into bits 3 to 7 of the second byte, so the target bits must be clear beforehand.
        /// Example: address 37 adds 1 to code[0], and 37 &lt;&lt; 3 is 296, which casts to the byte
        /// 0x28 for code[1].
        /// </summary>
        private void AssignAddress(byte[] code, int address)
        {
            code[0] |= (byte)(address >> 5);
            code[1] |= (byte)(address << 3);
        }

        /// <summary>
        /// Uses the same split as AssignAddress, applied to data[2] and data[3] for the shot number
        /// of presets 8 and up.
        /// </summary>
        private void AssignShot(int shotNumber)
        {
            data[2] |= (byte)(shotNumber >> 5);
            data[3] |= (byte)(shotNumber << 3);
        }
        #endregion
    }
}
