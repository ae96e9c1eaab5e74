/*
 * Covers the shared helpers: the checksum rules of PtzHelper applied to one sample frame, hex
 * formatting and value scaling, direction flipping, the delayed-command buffer format, and serial
 * port names through ComPortInfo.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Xunit;

namespace ALDEREL.PTZ.Core.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ChecksumsFollowEachProtocolsRule()
        {
            byte[] data = { 0xFF, 0x01, 0x00, 0x04, 0x3F, 0x00 };

            // Bytes 01 00 04 3F sum to 0x44; the trailing 00 adds nothing. The last argument masks
            // the sum, so 0x7F leaves 0x44, and FF+FF+01 = 0x1FF masks to 0xFF.
            Assert.Equal(0x44, PtzHelper.AddSum(data, 1, 5, 0xFF));
            Assert.Equal(0x44, PtzHelper.AddSum(data, 1, 5, 0x7F));
            Assert.Equal(0xFF, PtzHelper.AddSum(new byte[] { 0xFF, 0xFF, 0x01 }, 0, 3, 0xFF));
            // The other rules build on the same 0x44. SubstractSum gives 0x100 - 0x44 = 0xBC,
            // while HitachiSum and SamsungTSum give 0xFF - 0x44 = 0xBB.
            Assert.Equal(0xBC, PtzHelper.SubstractSum(data, 1, 5, 0xFF));
            Assert.Equal(0xBB, PtzHelper.HitachiSum(data, 1, 5, 0xFF));
            Assert.Equal(0xBB, PtzHelper.SamsungTSum(data, 1, 5, 0xFF));
            // XOR of FF 01 00 04 3F is 0xC5. Starting and ending at index 3 yields data[3] alone,
            // 0x04.
            Assert.Equal(0xC5, PtzHelper.XorSum(data, 0, 5));
            Assert.Equal(0x04, PtzHelper.XorSum(data, 3, 3));
        }

        [Fact]
        public void FormatBufferAndNormalizeValue()
        {
            Assert.Equal("FF 01 0A", PtzHelper.FormatBuffer(new byte[] { 0xFF, 0x01, 0x0A }));
            Assert.Equal("", PtzHelper.FormatBuffer(new byte[0]));
            // Scaling 50 from 0..99 onto 0..63 gives 50*63/99 = 31.8, kept as 31. The top of the
            // input range maps to the top of the output, so 0x3F becomes 0x11.
            Assert.Equal(31, PtzHelper.NormalizeValue(50, 0, 99, 0, 63));
            Assert.Equal(0x11, PtzHelper.NormalizeValue(0x3F, 0, 0x3F, 0, 0x11));
        }

        [Theory]
        [InlineData(Direction.East, true, false, Direction.West)]
        [InlineData(Direction.North, true, false, Direction.North)]
        [InlineData(Direction.South, false, true, Direction.North)]
        [InlineData(Direction.NorthEast, true, true, Direction.SouthWest)]
        [InlineData(Direction.SouthWest, true, false, Direction.SouthEast)]
        [InlineData(Direction.ZoomIn, true, true, Direction.ZoomIn)]
        [InlineData(Direction.Invalid, true, true, Direction.Invalid)]
        public void FlipDirectionReversesTheChosenAxes(Direction direction, bool pan, bool tilt, Direction expected)
        {
            // Flipping pan swaps east and west, and flipping tilt swaps north and south. An axis
            // that is not flipped keeps its part, and ZoomIn and Invalid pass through unchanged.
            Assert.Equal(expected, PtzHelper.FlipDirection(direction, pan, tilt));
        }

        [Fact]
        public void DelayedCommandListRoundTrips()
        {
            var items = new List<DelayedCommandItem>
            {
                new DelayedCommandItem(10, new byte[] { 0x81, 0x01, 0xFF, 0xEE }, 3),
                new DelayedCommandItem(50, new byte[] { 0x02 }, 1)
            };

            byte[] buffer = DelayedCommandSerializer.Serialize(items);
            var back = DelayedCommandSerializer.Deserialize(buffer);

            // The expected length is an 8-byte header plus, for each item, 8 bytes and its command
            // bytes. The last constructor argument is the count of bytes kept, so only 3 of the 4
            // command bytes are stored.
            Assert.Equal(8 + 8 + 3 + 8 + 1, buffer.Length);
            Assert.Equal(new[] { 10, 50 }, back.Select(i => i.DelayTime));
            Assert.Equal(new byte[] { 0x81, 0x01, 0xFF }, back[0].Command);
            Assert.Equal(new byte[] { 0x02 }, back[1].Command);
        }

        [Fact]
        public void DelayedCommandListRejectsWrongTagZeroCountAndTruncation()
        {
            byte[] empty = DelayedCommandSerializer.Serialize(new List<DelayedCommandItem>());
            byte[] wrongTag = DelayedCommandSerializer.Serialize(new List<DelayedCommandItem> { new DelayedCommandItem(1, new byte[] { 1 }, 1) });
            wrongTag[0] ^= 0xFF;

            // Deserialize gives null, not an empty list, in four cases: an empty list, a changed
            // first byte, a 2-byte buffer, and an 8-byte buffer with nothing after it. FrameTests
            // relies on null to mean a plain frame.
            Assert.Null(DelayedCommandSerializer.Deserialize(empty));
            Assert.Null(DelayedCommandSerializer.Deserialize(wrongTag));
            Assert.Null(DelayedCommandSerializer.Deserialize(new byte[] { 0xEB, 0xEA }));
            Assert.Null(DelayedCommandSerializer.Deserialize(new byte[] { 0xEB, 0xEA, 0xFD, 0xFE, 1, 0, 0, 0 }));
        }

        [Fact]
        public void SerialPortsFallBackToTheFrameworkListOffWindows()
        {
            // Where the framework list is used, the result is that list sorted by the current
            // culture.
            var expected = SerialPort.GetPortNames().OrderBy(n => n, System.StringComparer.CurrentCulture).ToArray();

            Assert.Equal(expected, ComPortInfo.EnumSerialPorts());
            Assert.Equal("COM3", ComPortInfo.GetPortName("USB Serial Port (COM3)"));
            // The name comes from the last pair of parentheses, so an earlier "(v2)" is skipped.
            Assert.Equal("COM12", ComPortInfo.GetPortName("Bridge (v2) (COM12)"));
        }
    }
}
