/*
 * Builds the catalogue of camera vendors offered for selection. A vendor with several models
 * carries them as ModelEntry items and has Protocol set to Unknown. A single-protocol vendor
 * carries its ProtocolType directly and leaves Models null. GetDefaultEntries creates a fresh list
 * on each call and sorts it by Name through CompareTo, and ToString on both classes returns Name
 * for display.
 */
using System;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core
{
    public class ProtocolEntry: IComparable
    {
        public string Name
        {
            get;
            set;
        }

        public ProtocolType Protocol
        {
            get;
            set;
        }

        public ModelEntry[] Models
        {
            get;
            set;
        }

        public ProtocolEntry()
        {
        }

        public ProtocolEntry(string name, ProtocolType protocol)
        {
            Name = name;
            Protocol = protocol;
        }

        public ProtocolEntry(string name, ModelEntry[] models)
        {
            Name = name;
            Protocol = ProtocolType.Unknown;
            Models = models;
        }

        #region Instance Operation
        public static List<ProtocolEntry> GetDefaultEntries()
        {
			List<ProtocolEntry> entries = new List<ProtocolEntry>();

			ProtocolEntry pelco = new ProtocolEntry("Pelco", new ModelEntry[] { new ModelEntry("Pelco D", ProtocolType.PelcoD), new ModelEntry("Pelco P", ProtocolType.PelcoP) });
			entries.Add(pelco);
			ProtocolEntry canon = new ProtocolEntry("Canon", new ModelEntry[] { new ModelEntry("Canon VC", ProtocolType.Canon), new ModelEntry("Canon XU/BU", ProtocolType.Canon2) });
			entries.Add(canon);
			ProtocolEntry panasonic = new ProtocolEntry("Panasonic", new ModelEntry[] { new ModelEntry("Panasonic WV", ProtocolType.PanasonicV1),
				new ModelEntry("Panasonic AW", ProtocolType.PanasonicAW),new ModelEntry("Panasonic KXC", ProtocolType.PanasonicKXC) });
			entries.Add(panasonic);
			ProtocolEntry ad = new ProtocolEntry("AD", new ModelEntry[] { new ModelEntry("AD ASCII", ProtocolType.ADAscii),
				new ModelEntry("AD Manchester", ProtocolType.ADManchester), new ModelEntry("AD RS422/485", ProtocolType.ADRS422RS485) });
			entries.Add(ad);
			ProtocolEntry lilin = new ProtocolEntry("Lilin", new ModelEntry[] { new ModelEntry("Merit LiLin 1", ProtocolType.LiLin1),
				new ModelEntry("Merit LiLin 2", ProtocolType.LiLin2) });
			entries.Add(lilin);

			entries.Add(new ProtocolEntry("Sony", ProtocolType.Sony));
			entries.Add(new ProtocolEntry("Bosch", ProtocolType.Bosch));
			entries.Add(new ProtocolEntry("Samsung", ProtocolType.Samsung));
			entries.Add(new ProtocolEntry("LG", ProtocolType.LG));
			entries.Add(new ProtocolEntry("Yoko", ProtocolType.Yoko));
			entries.Add(new ProtocolEntry("ERNA", ProtocolType.ERNA));
			entries.Add(new ProtocolEntry("Hitachi", ProtocolType.Hitachi));

            // List.Sort uses CompareTo, so entries end up in string.Compare order of their names;
            // for example, "Bosch" comes before "Canon" and "Panasonic" before "Pelco".
            entries.Sort();

            return entries;
        }

        #endregion

        #region Override
        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region IComparable Members

        /// <summary>
        /// string.Compare here is culture-sensitive. If obj is null or not a ProtocolEntry, the
        /// as-cast yields null and reading Name throws NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.Compare(Name, (obj as ProtocolEntry).Name);
        }

        #endregion
    }

    /// <summary>
    /// A named model within a vendor entry, mapping a display name to one ProtocolType.
    /// </summary>
    public class ModelEntry
    {
        public string Name
        {
            get;
            set;
        }

        public ProtocolType Protocol
        {
            get;
            set;
        }

        public ModelEntry()
        {
        }

        public ModelEntry(string name, ProtocolType protocol)
        {
            Name = name;
            Protocol = protocol;
        }

        #region Override
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
