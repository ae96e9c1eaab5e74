/*
 * Checks the serial frames each protocol builds. Each case creates a protocol by display name,
 * sets address 1, and calls Prepare with a PtzFunction and its parameter bytes. It then compares
 * the first Length bytes of Data as hex. When those bytes parse as a delayed-command list, each
 * command is shown with its delay, so one call can yield several frames sent in turn. Other cases
 * pin how protocols treat a stop after another command, which sub-functions they refuse and with
 * what message, and which parameters they reject.
 */
using System;
using System.Linq;
using Xunit;

namespace ALDEREL.PTZ.Core.Tests
{
    /// <summary>
    /// Serial command frames as a caller sends them: Data[0..Length), or each item of a
    /// delayed-command list with its delay.
    /// </summary>
    public class FrameTests
    {
        /// <summary>
        /// Directions travel in the byte parameter list, hence the casts. Invalid stands for no
        /// motion on that axis.
        /// </summary>
        private const byte NE = (byte)Direction.NorthEast;
        private const byte In = (byte)Direction.ZoomIn;
        private const byte None = (byte)Direction.Invalid;

        internal static string Frame(ProtocolBase protocol)
        {
            // Data can be longer than the frame, so only the first Length bytes count.
            byte[] bytes = protocol.Data.Take(protocol.Length).ToArray();
            var items = DelayedCommandSerializer.Deserialize(bytes);
            // Null means the bytes are not a delayed list, so they form one plain frame.
            if (items == null)
                return PtzHelper.FormatBuffer(bytes);
            return string.Join(" | ", items.Select(i => i.DelayTime + ": " + PtzHelper.FormatBuffer(i.Command)));
        }

        private static ProtocolBase Prepare(string displayName, PtzFunction function, params byte[] extra)
        {
            ProtocolBase protocol = ProtocolBase.Create(displayName);
            // Address is set before Prepare. Without it Bosch throws "Invalid address.", as
            // BadParametersThrow shows.
            protocol.Address = 1;
            protocol.Prepare(function, extra);
            return protocol;
        }

        /// <summary>
        /// Every protocol moves north-east at pan speed 32 and tilt speed 16 while zooming in at
        /// speed 20.
        /// </summary>
        [Theory]
        [InlineData("AD ASCII", "34 52 61 32 55 61 57 61")]
        [InlineData("AD Manchester", "66: B6 0C | 66: 92 0C | 66: 86 08")]
        [InlineData("AD RS422/485", "40: 01 C0 82 33 8A | 40: 01 C0 84 1A A1 | 40: 01 8A 75")]
        [InlineData("Bosch", "87 00 00 05 14 40 29 09")]
        [InlineData("Canon VC", "0: FF 30 31 00 50 31 39 41 EF | 0: FF 30 31 00 51 30 41 33 EF | 0: FF 30 31 00 60 31 31 EF")]
        [InlineData("Canon XU/BU", "10: FF 30 30 01 50 34 32 31 EF | 10: FF 30 30 01 51 31 41 42 EF | 10: FF 30 30 01 53 31 EF | 10: FF 30 30 01 A2 32 EF")]
        [InlineData("Cohu", "20: F8 01 72 37 8B | 20: F8 01 75 33 8C | 20: F8 01 5A 49 83")]
        [InlineData("Eagle PT", "50: FF 01 04 7F 04 | 50: FF 01 05 40 46 | 50: FF 01 07 7F 07")]
        [InlineData("ERNA", "10: 02 01 0E 81 40 D2 | 10: 02 01 01 25 00 29")]
        [InlineData("Hitachi", "A0 01 00 00 2A 08 04 01 FF AF C8")]
        [InlineData("LG-MULTIX", "E5 01 01 00 68 3F 1F AD")]
        [InlineData("Merit LiLin 1", "01 15 8B")]
        [InlineData("Merit LiLin 2", "E0 01 00 D5 37 03 10")]
        [InlineData("Panasonic AW", "23 50 37 35 0D 23 54 36 33 0D 23 5A 36 36 0D")]
        [InlineData("Panasonic KXC", "40")]
        [InlineData("Panasonic WV", "02 41 44 30 31 3B 47 43 46 3A 32 30 32 31 33 36 42 3A 32 30 32 32 34 32 30 03")]
        [InlineData("Pelco D", "FF 01 00 2A 20 10 5B")]
        [InlineData("Pelco P", "A0 00 00 2A 20 10 AF 15")]
        [InlineData("Samsung", "A0 00 01 01 20 06 20 10 A7")]
        [InlineData("Samsung-T", "A0 01 00 00 2A 14 0A 02 00 AF B4")]
        [InlineData("Sony(VISCA)", "50: 81 01 06 01 0C 05 02 01 FF | 50: 81 01 04 07 02 FF")]
        [InlineData("Yoko", "01 F0 18 00 04 ED")]
        public void FreeMoveFrame(string displayName, string expected)
        {
            // The five FreeMove bytes are direction, pan speed, tilt speed, zoom direction and
            // zoom speed. In Pelco D the speeds appear as 0x20 and 0x10, and the checksum is
            // 01+00+2A+20+10 = 0x5B. Canon XU/BU needs four commands, each with a delay of 10.
            Assert.Equal(expected, Frame(Prepare(displayName, PtzFunction.FreeMove, NE, 32, 16, In, 20)));
        }

        /// <summary>
        /// Each case is one function with its parameter bytes, mostly a sub-function followed by a
        /// number such as preset 5; functions that take no parameters get null. Pelco D AUX on 1
        /// checks out as 01+09+02 = 0x0C. Merit LiLin 1 needs eight delayed frames to set one
        /// preset.
        /// </summary>
        [Theory]
        [InlineData("AD ASCII", PtzFunction.AUX, new byte[] { (byte)AuxSubFunction.On, 1 }, "31 41 61")]
        [InlineData("AD Manchester", PtzFunction.AUX, new byte[] { (byte)AuxSubFunction.On, 1 }, "9A 08")]
        [InlineData("AD RS422/485", PtzFunction.Menu, new byte[] { (byte)MenuSubFunction.Open }, "01 CC 01 32")]
        [InlineData("Bosch", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 5 }, "86 00 00 07 05 05 17")]
        [InlineData("Canon VC", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 5 }, "FF 30 31 00 8A 35 EF")]
        [InlineData("Canon XU/BU", PtzFunction.StopAction, null, "10: FF 30 30 01 53 30 EF | 10: FF 30 30 01 A2 30 EF | 10: FF 30 30 01 A1 31 EF")]
        [InlineData("Cohu", PtzFunction.SelectCamera, null, "F8 01 73 32 8A")]
        [InlineData("Cohu", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 48 }, "F8 01 48 60 81")]
        [InlineData("Eagle PT", PtzFunction.Focus, new byte[] { (byte)FocusSubFunction.Far }, "FF 01 0A 7F 0A")]
        [InlineData("ERNA", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Set, 9 }, "10: 02 01 06 09 12 | 10: 02 01 05 09 11")]
        [InlineData("Hitachi", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 5 }, "A0 01 00 00 07 05 FF FF FF AF F5")]
        [InlineData("LG-MULTIX", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 5 }, "E5 01 01 A4 05 00 80 10")]
        [InlineData("Merit LiLin 1", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Set, 9 }, "10: 41 09 00 | 10: 01 01 83 | 10: 01 04 98 | 10: 01 10 FF | 10: 01 20 FF | 10: 01 00 D4 | 10: 01 00 D5 | 10: 81 03 64")]
        [InlineData("Merit LiLin 2", PtzFunction.AUX, new byte[] { (byte)AuxSubFunction.On, 1 }, "E0 01 00 0D 00 02 10")]
        [InlineData("Merit LiLin 2", PtzFunction.Menu, new byte[] { (byte)MenuSubFunction.Open }, "E0 01 00 1A 00 00 1B")]
        [InlineData("Panasonic AW", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Clear, 7 }, "23 43 30 37 0D")]
        [InlineData("Panasonic AW", PtzFunction.Iris, new byte[] { (byte)IrisSubFunction.Open }, "23 41 58 49 30 38 38 0D")]
        [InlineData("Panasonic KXC", PtzFunction.StopAction, null, "10: 4D | 10: 4A")]
        [InlineData("Panasonic WV", PtzFunction.Focus, new byte[] { (byte)FocusSubFunction.Far }, "02 41 44 30 31 3B 47 43 37 3A 32 30 32 31 32 32 41 03")]
        [InlineData("Pelco D", PtzFunction.AUX, new byte[] { (byte)AuxSubFunction.On, 1 }, "FF 01 00 09 00 02 0C")]
        [InlineData("Pelco P", PtzFunction.Menu, new byte[] { (byte)MenuSubFunction.Open }, "A0 00 00 07 00 5F AF 57")]
        [InlineData("Samsung", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 5 }, "A0 00 01 03 19 05 FF FF DF")]
        [InlineData("Samsung-T", PtzFunction.Iris, new byte[] { (byte)IrisSubFunction.Open }, "A0 01 00 10 00 00 00 00 00 AF EE")]
        [InlineData("Sony(VISCA)", PtzFunction.Preset, new byte[] { (byte)PresetSubFunction.Go, 5 }, "81 01 04 3F 02 04 FF")]
        [InlineData("Yoko", PtzFunction.Iris, new byte[] { (byte)IrisSubFunction.Open }, "01 F0 23 02 00 D0")]
        public void FunctionFrame(string displayName, PtzFunction function, byte[] extra, string expected)
        {
            Assert.Equal(expected, Frame(Prepare(displayName, function, extra)));
        }

        [Fact]
        public void HitachiSendsFullFramesAfterAutoFocusAndStopsFocusDrive()
        {
            // Auto focus on Hitachi leaves nothing to send (Length 0), yet the focus frames that
            // follow must still come out complete.
            ProtocolBase hitachi = Prepare("Hitachi", PtzFunction.Focus, (byte)FocusSubFunction.Auto);
            Assert.Equal(0, hitachi.Length);

            hitachi.Prepare(PtzFunction.Focus, new[] { (byte)FocusSubFunction.Far });
            // Far and Stop differ only in the fourth byte, 01 against 00. The last byte rises by
            // one as the byte sum drops by one.
            Assert.Equal("A0 01 00 01 00 00 00 40 FF AF BE", Frame(hitachi));
            hitachi.Prepare(PtzFunction.Focus, new[] { (byte)FocusSubFunction.Stop });
            Assert.Equal("A0 01 00 00 00 00 00 40 FF AF BF", Frame(hitachi));
        }

        [Fact]
        public void StopsEndTheMotionInsteadOfRepeatingTheCommandBefore()
        {
            ProtocolBase manchester = Prepare("AD Manchester", PtzFunction.Focus, (byte)FocusSubFunction.Far);
            manchester.Prepare(PtzFunction.Focus, new[] { (byte)FocusSubFunction.Stop });
            // A stop right after the motion it ends gives Length 0, so nothing is sent rather than
            // the focus frame again. StopAction after an AD ASCII move behaves the same way.
            Assert.Equal(0, manchester.Length);
            ProtocolBase ascii = Prepare("AD ASCII", PtzFunction.FreeMove, NE, 32, 16, In, 20);
            ascii.Prepare(PtzFunction.StopAction, null);
            Assert.Equal(0, ascii.Length);

            ProtocolBase eagle = Prepare("Eagle PT", PtzFunction.FreeMove, NE, 32, 16, In, 20);
            eagle.Prepare(PtzFunction.FreeMove, new byte[] { (byte)Direction.East, 32, 0, None, 0 });
            // Eagle PT sends one frame per axis. An East-only move after north-east keeps the pan
            // frame unchanged and gives zero-speed tilt and zoom frames. Each checksum is the sum
            // after FF, e.g. 01+05+00 = 0x06.
            Assert.Equal("50: FF 01 04 7F 04 | 50: FF 01 05 00 06 | 50: FF 01 07 00 08", Frame(eagle));

            ProtocolBase yoko = Prepare("Yoko", PtzFunction.FreeMove, (byte)Direction.East, 32, 0, None, 0);
            yoko.Prepare(PtzFunction.Focus, new[] { (byte)FocusSubFunction.Far });
            yoko.Prepare(PtzFunction.FreeMove, new byte[] { None, 0, 0, None, 0 });
            // Even with a focus command between the move and the all-stop, Yoko sends a single
            // stop frame.
            Assert.Equal("01 F0 13 00 00 E2", Frame(yoko));

            ProtocolBase sony = Prepare("Sony(VISCA)", PtzFunction.Preset, (byte)PresetSubFunction.Go, 5);
            sony.Prepare(PtzFunction.FreeMove, new byte[] { None, 0, 0, None, 0 });
            // A stop after a preset recall, with no move before it, sends nothing for Sony.
            Assert.Equal(0, sony.Length);
        }

        [Theory]
        [InlineData("Pelco D", PtzFunction.Iris, (byte)IrisSubFunction.Auto, "Pelco D doesn't support auto/manual iris command. ")]
        [InlineData("AD Manchester", PtzFunction.Preset, (byte)PresetSubFunction.Clear, "AD-Manchester doesn't support clear preset command.")]
        [InlineData("Canon VC", PtzFunction.Iris, (byte)IrisSubFunction.Open, "Not implemented")]
        [InlineData("Canon VC", PtzFunction.Preset, (byte)PresetSubFunction.Clear, "Canon protocol doesn't support this command.")]
        [InlineData("Canon XU/BU", PtzFunction.Preset, (byte)PresetSubFunction.Clear, "Canon XU/BU protocol doesn't support this command.")]
        [InlineData("AD ASCII", PtzFunction.Preset, (byte)PresetSubFunction.Clear, "AD ASCII protocol doesn't support this operation. ")]
        [InlineData("AD RS422/485", PtzFunction.Preset, (byte)PresetSubFunction.Clear, "AD RS422/485 protocol doesn't support this operation. ")]
        [InlineData("Bosch", PtzFunction.Preset, (byte)PresetSubFunction.Clear, "Bosch protocol doesn't support this operation. ")]
        [InlineData("Merit LiLin 1", PtzFunction.Preset, (byte)PresetSubFunction.Clear, "LiLin1 protocol doesn't support this operation.")]
        [InlineData("Yoko", PtzFunction.Preset, (byte)PresetSubFunction.Clear, "YOKO doesn't support clear preset command")]
        public void UnsupportedSubFunctionsThrow(string displayName, PtzFunction function, byte subFunction, string message)
        {
            // Two parameter bytes are passed, the sub-function and 1. The message is compared
            // exactly, trailing spaces included, so any change to a protocol's text breaks its
            // case.
            var error = Assert.Throws<UnsupportedException>(() => Prepare(displayName, function, subFunction, 1));
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void BadParametersThrow()
        {
            // Pelco D rejects AUX index 8 and a four-byte FreeMove list, since FreeMove needs
            // exactly five bytes.
            Assert.Equal("Aux index out of range.", Assert.Throws<ParameterFailureException>(() => Prepare("Pelco D", PtzFunction.AUX, (byte)AuxSubFunction.On, 8)).Message);
            Assert.Equal("Param list should have a length of 5.", Assert.Throws<ParameterFailureException>(() => Prepare("Pelco D", PtzFunction.FreeMove, NE, 1, 1, In)).Message);
            // Cohu and an unaddressed Bosch throw plain Exception. Assert.Throws matches the exact
            // type, so a subclass here would fail the assertion.
            Assert.Equal("Invalid preset number", Assert.Throws<Exception>(() => Prepare("Cohu", PtzFunction.Preset, (byte)PresetSubFunction.Set, 64)).Message);
            ProtocolBase bosch = ProtocolBase.Create("Bosch");
            // Create alone leaves the address unset, and Prepare rejects that.
            Assert.Equal("Invalid address.", Assert.Throws<Exception>(() => bosch.Prepare(PtzFunction.StopAction, null)).Message);
        }
    }
}
