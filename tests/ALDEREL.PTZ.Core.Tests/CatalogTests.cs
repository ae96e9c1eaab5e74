/*
 * Checks the protocol catalogue two ways. ProtocolEntry.GetDefaultEntries lists brands, and each
 * brand either carries one protocol or groups several models. ProtocolBase.Create turns a display
 * name into a protocol object, and gives null for a name it does not know.
 */
using System.Linq;
using Xunit;

namespace ALDEREL.PTZ.Core.Tests
{
    public class CatalogTests
    {
        [Fact]
        public void DefaultEntriesAreSortedBrandsWithTheirModels()
        {
            var entries = ProtocolEntry.GetDefaultEntries();

            // The twelve brand names must come back in alphabetical order. Brand names are not the
            // display names that Create takes, e.g. "Lilin" against "Merit LiLin 1".
            Assert.Equal(new[] { "AD", "Bosch", "Canon", "ERNA", "Hitachi", "LG", "Lilin", "Panasonic", "Pelco", "Samsung", "Sony", "Yoko" },
                entries.Select(e => e.Name));
            var pelco = entries.Single(e => e.Name == "Pelco");
            // A brand with several models has Unknown as its own protocol. The real protocols sit
            // in Models, in the order shown.
            Assert.Equal(ProtocolType.Unknown, pelco.Protocol);
            Assert.Equal(new[] { ProtocolType.PelcoD, ProtocolType.PelcoP }, pelco.Models.Select(m => m.Protocol).ToArray());
            var sony = entries.Single(e => e.Name == "Sony");
            Assert.Equal(ProtocolType.Sony, sony.Protocol);
            // A single-protocol brand is the opposite case: the protocol is on the entry itself
            // and the model list is null, not empty.
            Assert.Null(sony.Models);
        }

        [Theory]
        [InlineData("AD ASCII", "ProtocolADAscii")]
        [InlineData("AD Manchester", "ProtocolADManchester")]
        [InlineData("AD RS422/485", "ProtocolADRS422RS485")]
        [InlineData("Bosch", "ProtocolBosch")]
        [InlineData("Canon VC", "ProtocolCanon")]
        [InlineData("Canon XU/BU", "ProtocolCanon2")]
        [InlineData("Cohu", "ProtocolCohu")]
        [InlineData("Eagle PT", "ProtocolEaglePT")]
        [InlineData("ERNA", "ProtocolERNA")]
        [InlineData("Hitachi", "ProtocolHitachi")]
        [InlineData("LG-MULTIX", "ProtocolLG")]
        [InlineData("Merit LiLin 1", "ProtocolLiLin1")]
        [InlineData("Merit LiLin 2", "ProtocolLiLin2")]
        [InlineData("Panasonic AW", "ProtocolPanasonicAW")]
        [InlineData("Panasonic KXC", "ProtocolPanasonicKXC")]
        [InlineData("Panasonic WV", "ProtocolPanasonicV1")]
        [InlineData("Pelco D", "ProtocolPelcoD")]
        [InlineData("Pelco P", "ProtocolPelcoP")]
        [InlineData("Samsung", "ProtocolSamsung")]
        [InlineData("Samsung-T", "ProtocolSamsungT")]
        [InlineData("Sony(VISCA)", "ProtocolSony")]
        [InlineData("Yoko", "ProtocolYoko")]
        public void CreateFindsEachSerialProtocolByDisplayName(string displayName, string typeName)
        {
            // Only the concrete type name is compared, so a display name must match exactly,
            // spaces, slashes and parentheses included.
            Assert.Equal(typeName, ProtocolBase.Create(displayName).GetType().Name);
        }

        [Fact]
        public void CreateGivesNullForAnUnknownName()
        {
            // Any name outside the list yields null rather than an exception.
            Assert.Null(ProtocolBase.Create("No such camera"));
        }
    }
}
