/*
 * Drives each HTTP camera protocol against HttpCamera, a local camera started on a free loopback
 * port, and checks the camera's state after each command. Every case connects through Connect,
 * which sends TestOnline and then Initialization before any other function. Send then issues the
 * same functions and byte parameters the serial protocols take. The constructor points
 * XDG_CONFIG_HOME at a fresh temporary folder so the Canon preset file lands there, and Dispose
 * stops the camera and deletes the folder. Speeds are compared as the camera receives them, which
 * shows how each protocol scales the same input.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Alderel.PTZ.Core.Data.Camera;
using ALDEREL.PTZ.Core.IPProtocols;
using Newtonsoft.Json.Linq;
using StubCamera;
using Xunit;

namespace ALDEREL.PTZ.Core.Tests
{
    /// <summary>
    /// The HTTP IP protocols against the stand-in camera, through ProtocolIPBase as a caller
    /// uses it. ApplicationData points at a temporary folder for the Canon settings file.
    /// </summary>
    public class HttpCameraTests : IDisposable
    {
        private const byte NE = (byte)Direction.NorthEast;
        private const byte In = (byte)Direction.ZoomIn;
        private const byte None = (byte)Direction.Invalid;

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and its own
        /// camera.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly HttpCamera _camera;

        public HttpCameraTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_folder, "config"));
            _camera = StartCamera();
        }

        public void Dispose()
        {
            _camera.Dispose();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        internal static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped so that HttpCamera
            // can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static HttpCamera StartCamera(string user = null, string password = null)
        {
            // Most cases pass null user and password here and connect with
            // AuthenticationType.None; the authentication case passes both.
            var camera = new HttpCamera(FreePort(), user, password);
            camera.Start();
            return camera;
        }

        private static ProtocolIPBase Connect(string name, HttpCamera camera, AuthenticationType auth = AuthenticationType.None, string user = null, string password = null)
        {
            ProtocolIPBase protocol = ProtocolIPBase.Create(name);
            protocol.Initialize("127.0.0.1", camera.Port, auth, user, password);
            // This is where a wrong password fails, with "Connection failed. ".
            protocol.Send(PtzFunction.TestOnline, null);
            protocol.Send(PtzFunction.Initialization, null);
            return protocol;
        }

        private static void Send(ProtocolIPBase protocol, PtzFunction function, params byte[] extra)
        {
            protocol.Send(function, extra);
        }

        private int[] Motion()
        {
            CameraState s = _camera.State;
            // Speeds are returned in the order pan, tilt, zoom, matching the expected arrays
            // below.
            return new[] { s.PanSpeed, s.TiltSpeed, s.ZoomSpeed };
        }

        [Fact]
        public void CanonDrivesTheCameraAtItsOwnSpeeds()
        {
            ProtocolIPBase canon = Connect("Canon", _camera);

            Send(canon, PtzFunction.FreeMove, NE, 32, 16, In, 32);
            // Canon turns pan speed 32 into 500, tilt speed 16 into 250 and zoom speed 32 into 4.
            Assert.Equal(new[] { 500, 250, 4 }, Motion());
            Send(canon, PtzFunction.StopAction);
            Assert.Equal(new[] { 0, 0, 0 }, Motion());
            Send(canon, PtzFunction.Focus, (byte)FocusSubFunction.Near);
            Assert.Equal(-1, _camera.State.FocusMove);
            Send(canon, PtzFunction.Focus, (byte)FocusSubFunction.Manual);
            Assert.Equal("manual", _camera.State.FocusMode);
        }

        [Fact]
        public void CanonPresetsAreKeptInItsSettingsFile()
        {
            _camera.State.Pan = 1200;
            _camera.State.Tilt = -300;
            _camera.State.Zoom = 4000;
            // The preset file lies under the overridden config folder, named after the camera
            // host. It is written empty first, so Connect has to cope with a file that has no
            // content.
            string file = Path.Combine(_folder, "config", "Serial Port Tool", "PTZ Controller", "IPCam", "CanonVB", "127.0.0.1.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, string.Empty);
            ProtocolIPBase canon = Connect("Canon", _camera);

            Send(canon, PtzFunction.Preset, (byte)PresetSubFunction.Set, 3);
            // Set stores the camera's current pan, tilt and zoom as the single entry of "Presets",
            // read back from the file.
            var preset = JObject.Parse(File.ReadAllText(file))["Presets"].Single();
            _camera.State.Pan = _camera.State.Tilt = _camera.State.Zoom = 0;
            // A second, fresh connection recalls preset 3 and the position comes back, so the
            // preset outlives the protocol object that set it.
            Send(Connect("Canon", _camera), PtzFunction.Preset, (byte)PresetSubFunction.Go, 3);

            Assert.Equal(new[] { 3, 1200, -300, 4000 }, new[] { "Index", "Pan", "Tilt", "Zoom" }.Select(k => (int)preset[k]));
            Assert.Equal(new[] { 1200, -300, 4000 }, new[] { _camera.State.Pan, _camera.State.Tilt, _camera.State.Zoom });
        }

        [Fact]
        public void CanonIrisStopsAtTheCameraLimits()
        {
            _camera.State.IrisMin = 15;
            _camera.State.IrisMax = 17;
            ProtocolIPBase canon = Connect("Canon", _camera);

            Send(canon, PtzFunction.Iris, (byte)IrisSubFunction.Open);
            Send(canon, PtzFunction.Iris, (byte)IrisSubFunction.Open);
            Assert.Equal(17, _camera.State.Iris);
            // Of the five iris sends only three reach the camera, as 17, 16 and 15, so a step
            // beyond IrisMin or IrisMax sends no request.
            for (int i = 0; i < 3; i++)
                Send(canon, PtzFunction.Iris, (byte)IrisSubFunction.Close);

            Assert.Equal(15, _camera.State.Iris);
            // Each recorded request is split at '?', and only its query is compared.
            Assert.Equal(new[] { "me.iris=17", "me.iris=16", "me.iris=15" }, _camera.Requests.Where(r => r.Contains("me.iris")).Select(r => r.Split('?')[1]));
        }

        [Fact]
        public void PanasonicAWSendsItsCommandsThroughTheCgi()
        {
            ProtocolIPBase aw = Connect("Panasonic AW", _camera);

            Send(aw, PtzFunction.FreeMove, NE, 32, 16, In, 20);
            // With Panasonic AW the same 32, 16 and 20 reach the camera as 25, 13 and 16.
            Assert.Equal(new[] { 25, 13, 16 }, Motion());
            Send(aw, PtzFunction.StopAction);
            Assert.Equal(new[] { 0, 0, 0 }, Motion());
            Send(aw, PtzFunction.Focus, (byte)FocusSubFunction.Far);
            Assert.Equal(25, _camera.State.FocusMove);
            _camera.State.Pan = 700;
            Send(aw, PtzFunction.Preset, (byte)PresetSubFunction.Set, 4);
            _camera.State.Pan = 0;
            Send(aw, PtzFunction.Preset, (byte)PresetSubFunction.Go, 4);
            Assert.Equal(700, _camera.State.Pan);
            Send(aw, PtzFunction.Preset, (byte)PresetSubFunction.Clear, 4);
            // Clearing preset 4 leaves the camera with no presets at all.
            Assert.Empty(_camera.State.Presets);
        }

        [Fact]
        public void PanasonicAWIrisUsesTheIrisStepOfItsSettings()
        {
            ProtocolIPBase aw = Connect("Panasonic AW", _camera);
            // SetProperties takes the settings as XML. With IrisStep 10, one Open leaves the iris
            // at 273.
            aw.SetProperties("<PropertyPanasonicAW><PTMode>0</PTMode><IrisStep>10</IrisStep></PropertyPanasonicAW>");

            Send(aw, PtzFunction.Iris, (byte)IrisSubFunction.Open);

            Assert.Equal(273, _camera.State.Iris);
        }

        [Fact]
        public void PanasonicWVSendsPanTiltAndZoomAsTwoRequests()
        {
            ProtocolIPBase wv = Connect("Panasonic-WV", _camera);

            Send(wv, PtzFunction.FreeMove, NE, 32, 16, In, 20);
            // Panasonic WV turns 32, 16 and 20 into 2, 1 and 3.
            Assert.Equal(new[] { 2, 1, 3 }, Motion());
            Send(wv, PtzFunction.StopAction);
            Assert.Equal(new[] { 0, 0, 0 }, Motion());
            Send(wv, PtzFunction.Focus, (byte)FocusSubFunction.Far);
            Assert.Equal(3, _camera.State.FocusMove);
            Send(wv, PtzFunction.Iris, (byte)IrisSubFunction.Open);
            Assert.Equal(18, _camera.State.Iris);
            _camera.State.Tilt = 500;
            Send(wv, PtzFunction.Preset, (byte)PresetSubFunction.Set, 2);
            _camera.State.Tilt = 0;
            Send(wv, PtzFunction.Preset, (byte)PresetSubFunction.Go, 2);
            Assert.Equal(500, _camera.State.Tilt);
        }

        [Fact]
        public void PtzOpticsScalesSpeedsOntoTheCameraRange()
        {
            ProtocolIPBase optics = Connect("PTZOptics", _camera);

            Send(optics, PtzFunction.FreeMove, NE, 32, 16, In, 32);
            // PTZOptics turns 32, 16 and 32 into 12, 5 and 4.
            Assert.Equal(new[] { 12, 5, 4 }, Motion());
            // Here the stop is a FreeMove with Invalid directions and zero speeds, not StopAction.
            Send(optics, PtzFunction.FreeMove, None, 0, 0, None, 0);
            Assert.Equal(new[] { 0, 0, 0 }, Motion());
            Send(optics, PtzFunction.Focus, (byte)FocusSubFunction.Far);
            Assert.Equal(4, _camera.State.FocusMove);
            _camera.State.Zoom = 900;
            Send(optics, PtzFunction.Preset, (byte)PresetSubFunction.Set, 6);
            _camera.State.Zoom = 0;
            Send(optics, PtzFunction.Preset, (byte)PresetSubFunction.Go, 6);
            Assert.Equal(900, _camera.State.Zoom);
        }

        [Fact]
        public void SonySRGRecallsPresetsAtTheCamerasMaxVelocity()
        {
            _camera.State.PanTiltMaxVelocity = 18;
            ProtocolIPBase srg = Connect("Sony-SRG", _camera);

            Send(srg, PtzFunction.FreeMove, NE, 32, 16, In, 64);
            Assert.Equal(new[] { 50, 25, 25 }, Motion());
            Send(srg, PtzFunction.StopAction);
            Assert.Equal(new[] { 0, 0, 0 }, Motion());
            Send(srg, PtzFunction.Focus, (byte)FocusSubFunction.Far);
            Assert.Equal(4096, _camera.State.FocusMove);
            _camera.State.Pan = -800;
            Send(srg, PtzFunction.Preset, (byte)PresetSubFunction.Set, 5);
            _camera.State.Pan = 0;
            Send(srg, PtzFunction.Preset, (byte)PresetSubFunction.Go, 5);

            // Preset 5 is kept on the camera under the name "Preset005", and the recall speed
            // equals the camera's PanTiltMaxVelocity of 18.
            Assert.Equal("Preset005", _camera.State.Presets[5].Name);
            Assert.Equal(-800, _camera.State.Pan);
            Assert.Equal(18, _camera.State.RecallSpeed);
            // SendCgi returns the response text for a path on the camera, and a path the camera
            // lacks raises WebException.
            Assert.Contains("PanTiltMaxVelocity=18", srg.SendCgi("command/inquiry.cgi?inq=ptzf"));
            Assert.Throws<WebException>(() => srg.SendCgi("command/none.cgi"));
        }

        [Theory]
        [InlineData("Canon")]
        [InlineData("Panasonic AW")]
        [InlineData("Panasonic-WV")]
        [InlineData("PTZOptics")]
        [InlineData("Sony-SRG")]
        public void AuthenticatesWithBasicAndDigestAndRefusesAWrongPassword(string name)
        {
            // This second camera requires the given credentials, and the using block disposes it.
            // The constructor's camera goes unused in this case.
            using (HttpCamera camera = StartCamera("admin", "secret"))
            {
                Connect(name, camera, AuthenticationType.Basic, "admin", "secret");
                Connect(name, camera, AuthenticationType.Digest, "admin", "secret");
                // Digest with a wrong password throws plain Exception rather than a more specific
                // type.
                var error = Assert.Throws<Exception>(() => Connect(name, camera, AuthenticationType.Digest, "admin", "wrong"));

                Assert.Equal("Connection failed. ", error.Message);
            }
        }
    }
}
