/*
 * Picks an interpreter for a protocol and sets the contract that every interpreter follows. Create
 * maps a ProtocolType to a concrete class and returns null when none exists. Callers then call
 * EnumCommandTemplates to get editable layouts, and later pass a filled ExtendedCommand to
 * Interpret to get the bytes to send.
 */
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core.Extentsion.Interpreter
{
    public abstract class BaseInterpreter
    {
        public ProtocolType Protocol { get; set; }
        public static BaseInterpreter Create(ProtocolType protocol)
        {
            // Stays null for Bosch, LG, the Panasonic, AD ASCII/Manchester, LiLin and Yoko cases,
            // and for any value not listed, so callers must check for null.
            BaseInterpreter ip = null;
            switch (protocol)
            {
                case ProtocolType.PelcoD: ip = new PelcoDInterpreter(); break;
                case ProtocolType.PelcoP: ip = new PelcoPInterpreter(); break;
                case ProtocolType.Sony: ip = new SonyInterpreter(); break;
                case ProtocolType.Canon: ip = new CanonInterpreter(); break;
                case ProtocolType.Canon2:
                    ip = new CanonInterpreter();
                    // Canon2 reuses the Canon class. The protocol is overwritten after the
                    // constructor has set it to Canon, and EnumCommandTemplates reads that value
                    // to pick the command byte.
                    ip.Protocol = ProtocolType.Canon2;
                    break;
                case ProtocolType.Bosch: break;
                case ProtocolType.Samsung: ip = new SamsungInterpreter(); break;
                case ProtocolType.SamsungT: ip = new SamsungTInterpreter(); break;
                case ProtocolType.LG: break;
                case ProtocolType.PanasonicV1: break;
                case ProtocolType.PanasonicKXC: break;
                case ProtocolType.ADAscii: break;
                case ProtocolType.ADManchester: break;
                case ProtocolType.ADRS422RS485: ip = new ADRS422485Interpreter(); break;
                case ProtocolType.LiLin1: break;
                case ProtocolType.LiLin2: break;
                case ProtocolType.Yoko: break;
                case ProtocolType.ERNA: ip = new ERNAInterpreter(); break;
                case ProtocolType.Hitachi: ip = new HitachiInterpreter(); break;
            }
            return ip;
        }
        public abstract List<ExtendedCommand> EnumCommandTemplates();
        public abstract byte[] Interpret(ExtendedCommand command);
    }
}
