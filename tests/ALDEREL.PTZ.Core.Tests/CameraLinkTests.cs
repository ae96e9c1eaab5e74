/*
 * Drives ProtocolBase instances for Pelco D, Sony VISCA and Panasonic AW against SerialCamera,
 * which parses each written frame into its Pan, Tilt, Zoom and Iris and queues the replies that
 * queries read back. Each test writes through the protocol, then checks what the query returns or
 * what the camera's fields hold. Queries that could block run on a task with a five-second limit.
 */
using System.Linq;
using System.Threading.Tasks;
using StubCamera;
using Xunit;

namespace ALDEREL.PTZ.Core.Tests
{
    /// <summary>
    /// Position and iris queries through the stand-in serial camera.
    /// </summary>
    public class CameraLinkTests
    {
        [Fact]
        public void PelcoDGoesToAPositionAndReadsItBack()
        {
            var camera = new SerialCamera();
            ProtocolBase pelco = ProtocolBase.Create("Pelco D");
            pelco.Address = 1;

            pelco.GotoPosition(camera, 90.5, 30.25, 50, 0x07);
            // The last argument picks the axes. After 0x07 moves all three, 0x02 changes only
            // tilt, so pan stays 90.5 and zoom stays 50 while tilt becomes 45.
            pelco.GotoPosition(camera, 10, 45, 10, 0x02);

            Assert.True(pelco.QueryPosition(camera, out double pan, out double tilt, out double zoom));
            Assert.Equal(90.5, pan);
            Assert.Equal(45, tilt);
            Assert.Equal(50, zoom, 2);
        }

        [Fact]
        public void SonyGoesToAPositionAndReadsItBack()
        {
            var camera = new SerialCamera();
            ProtocolBase sony = ProtocolBase.Create("Sony(VISCA)");
            sony.Address = 1;
            sony.Prepare(PtzFunction.SelectCamera, null);
            camera.Write(sony.Data, 0, sony.Length);

            sony.GotoPosition(camera, 0.5, 0.25, 0.75, 0x07);

            Assert.True(sony.QueryPosition(camera, out double pan, out double tilt, out double zoom));
            Assert.Equal(new[] { 0.5, 0.25, 0.75 }, new[] { pan, tilt, zoom });
        }

        [Fact]
        public void SonyReadsTheReplyWhateverTheLastCommandLength()
        {
            // The raw values are expected back divided by 10000: 0x1234 is 4660, giving 0.466;
            // 0x0800 is 2048, giving 0.2048; 0x4000 is 16384, giving 1.6384.
            var camera = new SerialCamera { Pan = 0x1234, Tilt = 0x0800, Zoom = 0x4000 };
            ProtocolBase sony = ProtocolBase.Create("Sony(VISCA)");
            sony.Address = 1;
            double pan = 0, tilt = 0, zoom = 0;

            Task<bool> query = Task.Run(() => sony.QueryPosition(camera, out pan, out tilt, out zoom));

            Assert.True(query.Wait(5000), "QueryPosition did not return.");
            Assert.True(query.Result);
            Assert.Equal(new[] { 0.466, 0.2048, 1.6384 }, new[] { pan, tilt, zoom });
        }

        /// <summary>
        /// A serial line with no camera on it: nothing written is ever answered.
        /// </summary>
        private class NoCamera : ALDEREL.PTZ.Core.Output.AsyncOutputterBase
        {
            public override void Write(byte[] buffer, int offset, int count) { }

            public override int Read(byte[] buffer, int offset, int count) { return 0; }
        }

        [Fact]
        public void PositionQueriesWithoutAReplyFail()
        {
            ProtocolBase sony = ProtocolBase.Create("Sony(VISCA)");
            Task<bool> query = Task.Run(() => sony.QueryPosition(new NoCamera(), out _, out _, out _));

            // Pelco D is expected to give up on the calling thread when no reply comes, while the
            // Sony query is guarded by the task's wait.
            Assert.False(ProtocolBase.Create("Pelco D").QueryPosition(new NoCamera(), out _, out _, out _));
            Assert.True(query.Wait(5000), "QueryPosition did not return.");
            Assert.False(query.Result);
        }

        [Fact]
        public void PanasonicAWStepsTheIrisFromTheCachedPosition()
        {
            var camera = new SerialCamera { Iris = 0x600 };
            ProtocolBase aw = ProtocolBase.Create("Panasonic AW");
            aw.SetProperties("");

            Assert.True(aw.CacheIrisPosition(camera));
            aw.Prepare(PtzFunction.Iris, new[] { (byte)IrisSubFunction.Open });
            camera.Write(aw.Data, 0, aw.Length);
            // The expected values are steps of 0x88 taken from the cached 0x600 both times: 0x600
            // + 0x88 = 0x688, then 0x600 − 0x88 = 0x578, rather than a step down from 0x688.
            Assert.Equal(0x688, camera.Iris);
            aw.Prepare(PtzFunction.Iris, new[] { (byte)IrisSubFunction.Close });
            camera.Write(aw.Data, 0, aw.Length);

            Assert.Equal(0x578, camera.Iris);
            Assert.Equal(3, camera.Received.Count(f => f.SequenceEqual(new byte[] { (byte)'#', (byte)'G', (byte)'I', (byte)'\r' })));
        }
    }
}
