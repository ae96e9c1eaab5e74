/*
 * Exercises the ONVIF protocol driver against an in-process HTTP camera that records the
 * operations, velocities and presets it receives. xUnit builds a fresh instance per test, so every
 * test gets its own camera on a free port, seeded with two presets, and Dispose stops it
 * afterwards. Tests connect through Connect, send PtzFunction commands with byte payloads, and
 * then read the camera's recorded state back. The last test uses a UDP discovery responder on
 * loopback instead of the HTTP camera.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Alderel.PTZ.Core.Data.Camera;
using Alderel.PTZ.Core.Onvif.Discovery.Client;
using ALDEREL.PTZ.Core.IPProtocols;
using StubCamera;
using Xunit;

namespace ALDEREL.PTZ.Core.Tests
{
    /// <summary>
    /// The ONVIF protocol against the stand-in device, with WS-Security digest credentials.
    /// </summary>
    public class OnvifTests : IDisposable
    {
        /// <summary>
        /// These credentials match Connect's default password; passing any other password makes the
        /// WS-Security digest fail.
        /// </summary>
        private readonly HttpCamera _camera = new HttpCamera(HttpCameraTests.FreePort(), "admin", "secret");

        public OnvifTests()
        {
            _camera.Start();
            // The driver is expected to number device presets from 1 in list order, so "home"
            // becomes 1 and "door" becomes 2. Door's pan of 300 is what recalling preset index 1
            // must restore.
            _camera.Onvif.Presets.Add(new CameraState.PresetPosition { Token = "home", Name = "Home" });
            _camera.Onvif.Presets.Add(new CameraState.PresetPosition { Token = "door", Name = "Door", Pan = 300 });
        }

        public void Dispose()
        {
            _camera.Dispose();
        }

        /// <summary>
        /// TestOnline runs before Initialization, so a failed login throws before any preset query
        /// is sent. The wrong-password test checks for exactly that.
        /// </summary>
        private ProtocolIPBase Connect(string password = "secret")
        {
            ProtocolIPBase onvif = ProtocolIPBase.Create("ONVIF");
            onvif.Initialize("127.0.0.1", _camera.Port, AuthenticationType.None, "admin", password);
            onvif.Send(PtzFunction.TestOnline, null);
            onvif.Send(PtzFunction.Initialization, null);
            return onvif;
        }

        /// <summary>
        /// Ordered pan, tilt, zoom, to line up with the expected arrays.
        /// </summary>
        private float[] Velocities()
        {
            return new[] { _camera.Onvif.PanVelocity, _camera.Onvif.TiltVelocity, _camera.Onvif.ZoomVelocity };
        }

        [Fact]
        public void InitializeListsTheDevicePresetsAndCapabilities()
        {
            ProtocolIPBase onvif = Connect();

            Assert.Equal(new[] { "1 Home", "2 Door" }, onvif.InDevicePresets.Select(p => p.Position + " " + p.Name));
            Assert.True(onvif.Capabilities[PtzCapability.Focus]);
            Assert.True(onvif.Capabilities[PtzCapability.Preset]);
            // Preset support is reported, but clearing is expected to be unavailable.
            Assert.False(onvif.Capabilities[PtzCapability.ClearPreset]);
            Assert.Equal(_camera.Onvif.StreamUri, onvif.MediaUrl);
        }

        [Fact]
        public void FreeMoveAndStopReachContinuousMove()
        {
            ProtocolIPBase onvif = Connect();

            // The payload reads as direction, pan speed, tilt speed, zoom direction, zoom speed.
            // East at 63 of 63 gives a pan velocity of 1, and the Invalid zoom direction leaves
            // zoom at 0.
            onvif.Send(PtzFunction.FreeMove, new byte[] { (byte)Direction.East, 63, 0, (byte)Direction.Invalid, 0 });
            Assert.Equal(new[] { 1f, 0f, 0f }, Velocities());
            onvif.Send(PtzFunction.FreeMove, new byte[] { (byte)Direction.NorthWest, 21, 42, (byte)Direction.ZoomIn, 255 });
            // West and north map to negative velocities: 21/63 and 42/63 are negated, while ZoomIn
            // at 255 is expected to give 0.5.
            Assert.Equal(new[] { -21 / 63f, -42 / 63f, 0.5f }, Velocities());
            onvif.Send(PtzFunction.StopAction, null);

            Assert.Equal(new[] { 0f, 0f, 0f }, Velocities());
        }

        [Fact]
        public void PresetsAreSetRecalledAndClearedOnTheDevice()
        {
            ProtocolIPBase onvif = Connect();
            // The stored position that Set presets capture.
            _camera.State.Pan = 1500;

            // Set index 0 overwrites "home" with pan 1500. Set index 2 appends a new preset whose
            // name is taken from the trailing ASCII bytes.
            onvif.Send(PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Set, 0 });
            onvif.Send(PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Set, 2, (byte)'W', (byte)'a', (byte)'l', (byte)'l' });
            onvif.Send(PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 1 });
            Assert.Equal(300, _camera.State.Pan);
            // Recalling index 0 returns to 1500, which proves the earlier Set overwrote home's
            // position.
            onvif.Send(PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 0 });
            Assert.Equal(1500, _camera.State.Pan);
            onvif.Send(PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Clear, 1 });

            // Clearing index 1 removed "door". The preset added through index 2 carries the
            // device-assigned token "1".
            Assert.Equal(new[] { "home 1500", "1 1500" }, _camera.Onvif.Presets.Select(p => p.Token + " " + p.Pan));
            Assert.Equal("Wall", _camera.Onvif.Presets[1].Name);
        }

        [Fact]
        public void FocusGoesThroughTheImagingService()
        {
            ProtocolIPBase onvif = Connect();
            // Starts in manual mode so that switching to auto can be seen.
            _camera.State.FocusMode = "manual";

            onvif.Send(PtzFunction.Focus, new[] { (byte)FocusSubFunction.Auto });
            onvif.Send(PtzFunction.Focus, new[] { (byte)FocusSubFunction.Far });
            Assert.Equal("auto", _camera.State.FocusMode);
            // Far is expected to drive the imaging service at a speed of -0.5.
            Assert.Equal(-0.5f, _camera.Onvif.FocusSpeed);
            onvif.Send(PtzFunction.Focus, new[] { (byte)FocusSubFunction.Stop });

            Assert.Equal(0f, _camera.Onvif.FocusSpeed);
        }

        [Fact]
        public void AWrongPasswordFailsTheConnectionTest()
        {
            var error = Assert.Throws<Exception>(() => Connect("wrong"));

            // The message is compared exactly, including the trailing space.
            Assert.Equal("Connection failed. ", error.Message);
            Assert.DoesNotContain("GetPresets", _camera.Onvif.Operations);
        }

        [Fact]
        public void ADeviceClockAnHourAheadStillAuthenticates()
        {
            // The digest timestamp must still be accepted when the device clock runs an hour
            // ahead. Reading both presets shows that Initialization got past authentication.
            _camera.Onvif.ClockOffset = TimeSpan.FromHours(1);

            ProtocolIPBase onvif = Connect();

            Assert.Equal(2, onvif.InDevicePresets.Length);
        }

        [Fact]
        public void AVersionOneDeviceHasNoInDevicePresets()
        {
            // With major version 1, presets are neither listed nor set on the device.
            _camera.Onvif.Major = 1;
            ProtocolIPBase onvif = Connect();

            onvif.Send(PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Set, 0 });

            Assert.Empty(onvif.InDevicePresets);
            Assert.False(onvif.Capabilities[PtzCapability.Preset]);
            Assert.DoesNotContain("SetPreset", _camera.Onvif.Operations);
        }

        [Fact]
        public void AProbeIsAnsweredWithTheDeviceService()
        {
            int port = HttpCameraTests.FreePort();
            using (var responder = new DiscoveryResponder(port, _camera.Onvif.DeviceServiceUrl))
            {
                responder.Start();
                // Port 0 binds the client to any free local port.
                var client = new OnvifUdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                Guid messageId = Guid.NewGuid();

                Assert.True(client.SendProbeAsync(messageId, new IPEndPoint(IPAddress.Loopback, port)).Wait(5000));
                var receive = client.ReceiveAsync();
                Assert.True(receive.Wait(5000), "No answer to the probe.");
                client.Close();

                XElement answer = XDocument.Parse(Encoding.UTF8.GetString(receive.Result.Buffer)).Root;
                // The answer must reference the probe through RelatesTo, written as "urn:uuid:"
                // followed by the GUID in its default format.
                Assert.Equal("urn:uuid:" + messageId, answer.Descendants().Single(e => e.Name.LocalName == "RelatesTo").Value);
                Assert.Equal(_camera.Onvif.DeviceServiceUrl, answer.Descendants().Single(e => e.Name.LocalName == "XAddrs").Value);
            }
        }
    }
}
