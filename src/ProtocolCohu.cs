/*
 * Builds Cohu frames: 0xf8, the address byte, one or two command bytes, and a checksum byte. The
 * checksum has bit 0x80 set and takes its low four bits from PtzHelper.XorSum. Each
 * PackStandardCmd call allocates a new array, assigns it to data and returns it, so the frames it
 * returns are separate objects. Single-frame requests keep that array in data and set length to
 * its size. FreeMove and StopAction collect frames as DelayedCommandItems with delay 20 and
 * replace data with the serialised chain. Pan and tilt are sent as separate frames, so a diagonal
 * takes two.
 */
using System;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core
{
    [System.ComponentModel.DisplayName("Cohu")]
    class ProtocolCohu : ProtocolBase
    {
        public ProtocolCohu()
        {
            // Initial five-byte buffer; most commands replace it with a newly allocated array.
            data = new byte[5];
            length = 5;
        }

        protected override void Iris(IrisSubFunction subFunc)
        {
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                case IrisSubFunction.Manual:
                    throw new UnsupportedException("Auto/manual iris command not supported");
                case IrisSubFunction.Open:
                    data = PackStandardCmd("IO");
                    break;
                case IrisSubFunction.Close:
                    data = PackStandardCmd("IC");
                    break;
                case IrisSubFunction.Stop:
                    data = PackStandardCmd("IS");
                    break;
                default:
                    break;
            }
            // length is taken from the array just built, so it counts the checksum byte.
            length = data.Length;
        }

        protected override void Preset(PresetSubFunction subFunc, byte index)
        {
            // Only presets 0-63 are accepted; 64 and above throw before anything is built.
            if (index >= 64)
            {
                throw new Exception("Invalid preset number");
            }

            int value = index;
            // Presets 0-47 map to 0x10-0x3F and presets 48-63 to 0x60-0x6F, e.g. 48 gives 0x60
            // and 63 gives 0x6F.
            if (value <= 47)
            {
                value = 0x010 + value;
            }
            else
            {
                value = 0x60 + value - 48;
            }

            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    // Set uses code 0x50 and Go uses 0x48, each followed by the mapped preset
                    // byte; preset 10 becomes 0x1A.
                    data = PackStandardCmd(0x50, (byte)value);
                    break;
                case PresetSubFunction.Go:
                    data = PackStandardCmd(0x48, (byte)value);
                    break;
                case PresetSubFunction.Clear:
                    // Clear returns before length is recomputed, leaving data untouched and length
                    // 0.
                    length = 0;
                    return;
                default:
                    break;
            }
            length = data.Length;
        }

        protected override void Focus(FocusSubFunction subFunc)
        {
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                case FocusSubFunction.Manual:
                    throw new UnsupportedException("Auto/manual focus command not supported");
                case FocusSubFunction.Far:
                    data = PackStandardCmd("FF");
                    break;
                case FocusSubFunction.Near:
                    data = PackStandardCmd("FN");
                    break;
                case FocusSubFunction.Stop:
                    data = PackStandardCmd("FS");
                    break;
                default:
                    break;
            }
            length = data.Length;
        }

        protected override void FreeMove(byte[] coordinates)
        {
            FreeMoveItem freeMove = new FreeMoveItem(coordinates);
            // PreparePTZCmd returns the frames in send order. The serialised result then replaces
            // data as a new array instead of being copied into the old one.
            List<DelayedCommandItem> ptzCmdList = PreparePTZCmd(freeMove);
            byte[] cmdSet = DelayedCommandSerializer.Serialize(ptzCmdList);
            data = cmdSet;
            length = cmdSet.Length;
        }

        protected override void SelectCamera()
        {
            // Camera selection is a single "s2" frame.
            data = PackStandardCmd("s2");
            length = data.Length;
        }

        protected override void StopAction()
        {
            List<DelayedCommandItem> commandList = new List<DelayedCommandItem>();
            byte[] ptzCmd;

            // Sends PS, TS, ZS, FS and IS in that order, five frames each with delay 20.
            ptzCmd = PackStandardCmd("PS");
            commandList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
            ptzCmd = PackStandardCmd("TS");
            commandList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
            ptzCmd = PackStandardCmd("ZS");
            commandList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
            ptzCmd = PackStandardCmd("FS");
            commandList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
            ptzCmd = PackStandardCmd("IS");
            commandList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));

            byte[] ptzCmdSet = DelayedCommandSerializer.Serialize(commandList);
            data = ptzCmdSet;
            length = ptzCmdSet.Length;
        }

        #region Private methods
        private List<DelayedCommandItem> PreparePTZCmd(FreeMoveItem fmItem)
        {
            List<DelayedCommandItem> ptzCmdList = new List<DelayedCommandItem>();
            byte[] ptzCmd = null;
            const byte codeBase = (byte)'0';
            // Speeds 0-63 scale to 0-14 and are offset from '0': 32 gives '7' (0x37), and 63 gives
            // 945 / 64 = 14, which is 0x3E.
            byte panSpeed = (byte)(codeBase + (fmItem.PanSpeed * 0x0F / 0x40));
            byte tiltSpeed = (byte)(codeBase + (fmItem.TiltSpeed * 0x0F / 0x40));
            // With no pan/tilt direction, PS and TS frames are queued. A diagonal queues a pan
            // frame and then a tilt frame.
            switch (fmItem.PanTiltWay)
            {
                case Direction.Invalid:
                    ptzCmd = PackStandardCmd("PS");
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    ptzCmd = PackStandardCmd("TS");
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                case Direction.East:
                    ptzCmd = PackStandardCmd((byte)'r', panSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                case Direction.South:
                    ptzCmd = PackStandardCmd((byte)'d', tiltSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                case Direction.West:
                    ptzCmd = PackStandardCmd((byte)'l', panSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                case Direction.North:
                    ptzCmd = PackStandardCmd((byte)'u', tiltSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                case Direction.SouthEast:
                    ptzCmd = PackStandardCmd((byte)'r', panSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    ptzCmd = PackStandardCmd((byte)'d', tiltSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                case Direction.SouthWest:
                    ptzCmd = PackStandardCmd((byte)'l', panSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    ptzCmd = PackStandardCmd((byte)'d', tiltSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                case Direction.NorthEast:
                    ptzCmd = PackStandardCmd((byte)'r', panSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    ptzCmd = PackStandardCmd((byte)'u', tiltSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                case Direction.NorthWest:
                    ptzCmd = PackStandardCmd((byte)'l', panSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    ptzCmd = PackStandardCmd((byte)'u', tiltSpeed);
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                default:
                    break;
            }
            switch (fmItem.ZoomWay)
            {
                // A ZS frame is queued when the zoom direction is Invalid, so an idle zoom is sent
                // explicitly.
                case Direction.Invalid:
                    ptzCmd = PackStandardCmd("ZS");
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                case Direction.ZoomIn:
                    ptzCmd = PackStandardCmd("ZI");
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                case Direction.ZoomOut:
                    ptzCmd = PackStandardCmd("ZO");
                    ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                    break;
                default:
                    break;
            }
            // When both axes are idle, FS and IS are added too, so the chain matches StopAction's
            // PS, TS, ZS, FS, IS order.
            if (fmItem.PanTiltWay == Direction.Invalid && fmItem.ZoomWay == Direction.Invalid)
            {
                ptzCmd = PackStandardCmd("FS");
                ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
                ptzCmd = PackStandardCmd("IS");
                ptzCmdList.Add(new DelayedCommandItem(20, ptzCmd, ptzCmd.Length));
            }
            return ptzCmdList;
        }

        private byte[] PackStandardCmd(string cmd)
        {
            // Frame size is 3 + command length: "PS" gives 0xf8, the address, 'P', 'S' and the
            // checksum.
            data = new byte[3 + cmd.Length];
            data[0] = 0xf8;
            data[1] = address;
            for (int i = 0; i < cmd.Length; i++)
            {
                data[2 + i] = (byte)(cmd[i]);
            }
            // XorSum is called from index 0 with 1 + cmd.Length. Only its low nibble is kept and
            // 0x80 is set, so the last byte lies in 0x80-0x8F.
            data[2 + cmd.Length] = (byte)((PtzHelper.XorSum(data, 0, 1 + cmd.Length) & 0x0F) | 0x80);
            // Every caller sets length again afterwards, either from data.Length or from the
            // serialised chain.
            length = 3 + cmd.Length - 1;
            return data;
        }

        private byte[] PackStandardCmd(byte byte1, byte byte2)
        {
            data = new byte[5];
            data[0] = 0xf8;
            data[1] = address;
            data[2] = byte1;
            data[3] = byte2;
            // XorSum is called from index 0 with 3, and the result is masked and flagged as in the
            // string form.
            data[4] = (byte)((PtzHelper.XorSum(data, 0, 3) & 0x0F) | 0x80);
            length = 5;
            return data;
        }
        #endregion
    }
}
