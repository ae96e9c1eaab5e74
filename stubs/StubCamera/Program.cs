// STAND-IN: the start of the stand-in camera, not a real device.
using System;
using System.Threading;

namespace StubCamera
{
    /// <summary>
    /// StubCamera.exe port [user password]: serves the HTTP camera and the ONVIF device on
    /// 127.0.0.1, answers WS-Discovery probes on the same UDP port, and prints each request until
    /// it is stopped.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 && args.Length != 3 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: StubCamera.exe port [user password]");
                return 2;
            }
            var camera = args.Length == 3 ? new HttpCamera(port, args[1], args[2]) : new HttpCamera(port);
            camera.Start();
            new DiscoveryResponder(port, camera.Onvif.DeviceServiceUrl).Start();
            Console.WriteLine("Stand-in camera on http://127.0.0.1:{0}/, ONVIF device service {1}, discovery on UDP port {0}", port, camera.Onvif.DeviceServiceUrl);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
