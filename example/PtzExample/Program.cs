using System;
using System.Collections.Generic;
using System.Linq;
using ALDEREL.PTZ.Core;
using ALDEREL.PTZ.Core.IPProtocols;
using Alderel.PTZ.Core.Data.Camera;

namespace PtzExample
{
    /// <summary>
    /// The library's example: prints a serial protocol's frames, drives an IP camera, or shows a
    /// protocol's settings dialog.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// FreeMove data shared by the serial and IP runs; the step labels read it as north-east at
        /// speed 32 with zoom in.
        /// </summary>
        private static readonly byte[] NorthEastZoomIn = { (byte)Direction.NorthEast, 32, 32, (byte)Direction.ZoomIn, 32 };

        /// <summary>
        /// Exit codes: 2 for bad usage, 1 for an unknown protocol or any failed IP step, 0
        /// otherwise. A non-numeric address or port, or an address above 255, throws from Parse
        /// before any mode runs.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "serial")
                return Serial(args[1], byte.Parse(args[2]));
            if ((args.Length == 4 || args.Length == 6) && args[0] == "ip")
                return Ip(args[1], args[2], int.Parse(args[3]), args.Length == 6 ? args[4] : null, args.Length == 6 ? args[5] : null);
            if (args.Length == 2 && args[0] == "properties")
                return Properties(args[1]);
            Console.Error.WriteLine("Usage: PtzExample serial \"<DisplayName>\" <address>");
            Console.Error.WriteLine("       PtzExample ip \"<name>\" <host> <port> [user password]");
            Console.Error.WriteLine("       PtzExample properties \"<DisplayName>\"");
            return 2;
        }

        private static int Serial(string displayName, byte address)
        {
            ProtocolBase protocol = ProtocolBase.Create(displayName);
            // Create returns null for a name it does not know.
            if (protocol == null)
                return Unknown(displayName);
            protocol.Address = address;
            var steps = new List<Tuple<string, PtzFunction, byte[]>>
            {
                Tuple.Create("Initialization", PtzFunction.Initialization, (byte[])null),
                Tuple.Create("SelectCamera", PtzFunction.SelectCamera, (byte[])null),
                Tuple.Create("FreeMove north-east, speed 32, zoom in", PtzFunction.FreeMove, NorthEastZoomIn),
                Tuple.Create("StopAction", PtzFunction.StopAction, (byte[])null),
                Tuple.Create("Preset Go 1", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 1 })
            };
            foreach (var step in steps)
            {
                try
                {
                    // Prepare throws for a function the protocol does not support. The step is
                    // reported and the remaining steps still run.
                    protocol.Prepare(step.Item2, step.Item3);
                }
                catch (Exception e)
                {
                    Console.WriteLine("{0}: not supported ({1})", step.Item1, e.Message.Trim());
                    continue;
                }
                // Data can be longer than the frame, and only its first Length bytes belong to
                // this step.
                byte[] frame = protocol.Data.Take(protocol.Length).ToArray();
                // A null result means the frame is one plain command. Otherwise the frame packs
                // several commands, each sent after its own delay.
                List<DelayedCommandItem> items = DelayedCommandSerializer.Deserialize(frame);
                if (items == null)
                {
                    Console.WriteLine("{0}: {1}", step.Item1, PtzHelper.FormatBuffer(frame));
                    continue;
                }
                Console.WriteLine("{0}: {1} delayed commands", step.Item1, items.Count);
                foreach (DelayedCommandItem item in items)
                    Console.WriteLine("    after {0}: {1}", item.DelayTime, PtzHelper.FormatBuffer(item.Command));
            }
            return 0;
        }

        private static int Ip(string name, string host, int port, string user, string password)
        {
            ProtocolIPBase protocol = ProtocolIPBase.Create(name);
            if (protocol == null)
                return Unknown(name);
            // With no user the camera is reached without authentication. With a user, Digest is
            // used.
            protocol.Initialize(host, port, user == null ? AuthenticationType.None : AuthenticationType.Digest, user, password);
            // Preset Set 1 comes before Go 1 so that Go has a stored position to move to.
            var steps = new List<Tuple<string, PtzFunction, byte[]>>
            {
                Tuple.Create("TestOnline", PtzFunction.TestOnline, (byte[])null),
                Tuple.Create("Initialization", PtzFunction.Initialization, (byte[])null),
                Tuple.Create("FreeMove north-east, speed 32, zoom in", PtzFunction.FreeMove, NorthEastZoomIn),
                Tuple.Create("StopAction", PtzFunction.StopAction, (byte[])null),
                Tuple.Create("Preset Set 1", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Set, 1 }),
                Tuple.Create("Preset Go 1", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 1 })
            };
            // Every step runs even after one fails. Any failure turns the exit code into 1.
            int failed = 0;
            foreach (var step in steps)
            {
                try
                {
                    protocol.Send(step.Item2, step.Item3);
                    Console.WriteLine("{0}: done", step.Item1);
                }
                catch (Exception e)
                {
                    failed++;
                    Console.WriteLine("{0}: failed ({1})", step.Item1, e.Message.Trim());
                }
            }
            return failed == 0 ? 0 : 1;
        }

        private static int Properties(string displayName)
        {
            ProtocolBase protocol = ProtocolBase.Create(displayName);
            if (protocol == null)
                return Unknown(displayName);
            protocol.SetProperties("");
            Console.WriteLine(protocol.ShowProperties());
            return 0;
        }

        private static int Unknown(string name)
        {
            Console.Error.WriteLine("Unknown protocol: {0}", name);
            return 1;
        }
    }
}
