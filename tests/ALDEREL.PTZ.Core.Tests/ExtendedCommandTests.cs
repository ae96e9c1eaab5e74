/*
 * Exercises the extended-command model. Each BaseInterpreter offers templates of command bytes,
 * and Interpret turns a filled copy into a wire frame. The same command must survive XmlSerializer
 * and Clone unchanged. Templates mix fixed bytes, user-input bytes that take the camera address,
 * and null open slots; Fill fills them the way the editor does. Value ranges, which limit what a
 * user-input byte may hold, are checked on their own.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ALDEREL.PTZ.Core.Extentsion;
using ALDEREL.PTZ.Core.Extentsion.Byte;
using ALDEREL.PTZ.Core.Extentsion.Interpreter;
using ALDEREL.PTZ.Core.Extentsion.Range;
using Xunit;

namespace ALDEREL.PTZ.Core.Tests
{
    public class ExtendedCommandTests
    {
        /// <summary>
        /// Fills a template as an editor does: user input bytes get the address, open slots the
        /// given bytes in order.
        /// </summary>
        private static ExtendedCommand Fill(ExtendedCommand template, byte address, byte[] slots)
        {
            // Works on a clone, so the interpreter's template list keeps its open slots for the
            // next call.
            var command = (ExtendedCommand)template.Clone();
            int next = 0;
            for (int i = 0; i < command.Bytes.Count; i++)
            {
                // A null entry is an open slot and becomes a fixed BasicCommandByte holding the
                // next given byte. Fixed bytes already in the template are left as they are.
                if (command.Bytes[i] == null)
                    command.Bytes[i] = new BasicCommandByte(slots[next++], false);
                else if (command.Bytes[i] is UserInputCommandByte)
                    command.Bytes[i].Value = address;
            }
            // Every given byte must have been used, so the slot array has to match the template's
            // open slots exactly. Too many fail here; too few throw inside the loop when slots
            // runs out.
            Assert.Equal(slots.Length, next);
            return command;
        }

        /// <summary>
        /// Pelco D case: address 01 and slots 00 02 20 20 follow FF, and the last byte is their
        /// sum, 01+00+02+20+20 = 0x43. Pelco P ends with the XOR of all seven bytes before it,
        /// A0^02^AF = 0x0D. Sony starts with 0x80 plus the address.
        /// </summary>
        [Theory]
        [InlineData(ProtocolType.PelcoD, 0, 1, new byte[] { 0x00, 0x02, 0x20, 0x20 }, new byte[] { 0xFF, 0x01, 0x00, 0x02, 0x20, 0x20, 0x43 })]
        [InlineData(ProtocolType.PelcoP, 0, 0, new byte[] { 0x00, 0x02, 0x20, 0x20 }, new byte[] { 0xA0, 0x00, 0x00, 0x02, 0x20, 0x20, 0xAF, 0x0D })]
        [InlineData(ProtocolType.Sony, 1, 1, new byte[] { 0x04, 0x07, 0x02 }, new byte[] { 0x81, 0x01, 0x04, 0x07, 0x02, 0xFF })]
        [InlineData(ProtocolType.Canon, 1, 1, new byte[] { 0xA2, 0x30 }, new byte[] { 0xFF, 0x30, 0x31, 0x00, 0xA2, 0x30, 0xEF })]
        [InlineData(ProtocolType.Canon2, 1, 0, new byte[] { 0xA2, 0x32 }, new byte[] { 0xFF, 0x30, 0x30, 0x01, 0xA2, 0x32, 0xEF })]
        [InlineData(ProtocolType.Samsung, 0, 2, new byte[] { 0x01, 0x00, 0x02, 0x3F, 0x00 }, new byte[] { 0xA0, 0x00, 0x02, 0x01, 0x00, 0x02, 0x3F, 0x00, 0xBB })]
        [InlineData(ProtocolType.SamsungT, 0, 1, new byte[] { 0x00, 0x02, 0x1F, 0x00, 0x00, 0x00 }, new byte[] { 0xA0, 0x01, 0x00, 0x00, 0x02, 0x1F, 0x00, 0x00, 0x00, 0xAF, 0xDD })]
        [InlineData(ProtocolType.ADRS422RS485, 1, 3, new byte[] { 0x10, 0x20 }, new byte[] { 0x03, 0x10, 0x20, 0xCD })]
        [InlineData(ProtocolType.ERNA, 0, 5, new byte[] { 0x41, 0x42, 0x43 }, new byte[] { 0x02, 0x05, 0x41, 0x42, 0x43, 0xCD })]
        [InlineData(ProtocolType.Hitachi, 0, 1, new byte[] { 0x00, 0x03, 0x05, 0xFF, 0xFF, 0xFF }, new byte[] { 0xA0, 0x01, 0x00, 0x00, 0x03, 0x05, 0xFF, 0xFF, 0xFF, 0xAF, 0xF9 })]
        public void InterpreterFillsItsTemplateAndChecksum(ProtocolType protocol, int template, byte address, byte[] slots, byte[] expected)
        {
            var interpreter = BaseInterpreter.Create(protocol);

            var command = Fill(interpreter.EnumCommandTemplates()[template], address, slots);

            Assert.Equal(protocol, interpreter.Protocol);
            Assert.Equal(expected, interpreter.Interpret(command));
        }

        [Fact]
        public void ProtocolsWithoutInterpreterGiveNull()
        {
            // Bosch is a known protocol with no interpreter, and Unknown has none either, so
            // callers must check the result of Create for null.
            Assert.Null(BaseInterpreter.Create(ProtocolType.Bosch));
            Assert.Null(BaseInterpreter.Create(ProtocolType.Unknown));
        }

        [Fact]
        public void TemplatesShowTheirLabelsAndOpenSlots()
        {
            var sony = BaseInterpreter.Create(ProtocolType.Sony).EnumCommandTemplates();
            var samsungT = BaseInterpreter.Create(ProtocolType.SamsungT).EnumCommandTemplates()[0];

            Assert.Equal(new[] { "5 bytes command", "6 bytes command", "7 bytes command", "8 bytes command", "9 bytes command" }, sony.Select(c => c.Name));
            // Index 3 is the 8-byte template: the address, a fixed 01, five open slots shown as
            // ??, and a fixed FF.
            Assert.Equal("Address 01 ?? ?? ?? ?? ?? FF", sony[3].BytesString);
            // Fixed Samsung-T bytes show their labels in place of a value, and the six open slots
            // show as ??.
            Assert.Equal("Start Camera ID Host ID ?? ?? ?? ?? ?? ?? End Checksum", samsungT.BytesString);
        }

        [Fact]
        public void ExtendedCommandRoundTripsThroughXmlSerializer()
        {
            var interpreter = BaseInterpreter.Create(ProtocolType.PelcoD);
            var command = Fill(interpreter.EnumCommandTemplates()[0], 3, new byte[] { 0x00, 0x07, 0x00, 0x05 });
            command.Name = "Go to preset 5";
            var serializer = new XmlSerializer(typeof(ExtendedCommand));
            var writer = new StringWriter();

            serializer.Serialize(writer, command);
            var back = (ExtendedCommand)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal("Go to preset 5", back.Name);
            Assert.Equal(command.BytesString, back.BytesString);
            // Bytes keeps its element types through XML. The address stays a UserInputCommandByte
            // with a MinMaxRange whose maximum is 31, and a filled slot stays a BasicCommandByte.
            var address = Assert.IsType<UserInputCommandByte>(back.Bytes[1]);
            Assert.Equal(31, Assert.IsType<MinMaxRange>(address.Range).Max);
            Assert.IsType<BasicCommandByte>(back.Bytes[2]);
            // The original, the deserialized copy and a clone must all interpret to the same
            // bytes.
            Assert.Equal(interpreter.Interpret(command), interpreter.Interpret(back));
            Assert.Equal(interpreter.Interpret(command), interpreter.Interpret((ExtendedCommand)command.Clone()));
        }

        [Fact]
        public void ValueRangesOfferAndConvertTheirValues()
        {
            IValueRange minMax = new MinMaxRange(253, 255);
            IValueRange onOff = new OnOffRange(0x02, 0x03);

            // Both ends of a MinMaxRange are included, so 253 to 255 offers three values and 252
            // lies outside.
            Assert.Equal(new[] { "253", "254", "255" }, minMax.GetValues());
            Assert.False(minMax.IsValid(252));
            Assert.Equal(254, minMax.GetByte("254"));
            Assert.Equal(new[] { "Off", "On" }, onOff.GetValues());
            // An OnOffRange maps "Off" to its first byte and "On" to its second; any other byte is
            // invalid.
            Assert.Equal(0x02, onOff.GetByte("Off"));
            Assert.Equal(0x03, onOff.GetByte("On"));
            Assert.Equal("Off", onOff.GetValue(0x02));
            Assert.False(onOff.IsValid(0x04));
            Assert.Equal(253, ((MinMaxRange)minMax.Clone()).Min);
        }
    }
}
