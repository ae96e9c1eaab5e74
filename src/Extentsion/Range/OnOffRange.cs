/*
 * A two-state range whose raw byte is either OffValue or OnValue, shown as "Off" and "On".
 */
using System;

namespace ALDEREL.PTZ.Core.Extentsion.Range
{
    [Serializable]
    public class OnOffRange : IValueRange
    {
        public byte OffValue { get; set; }
        public byte OnValue { get; set; }
        public OnOffRange() { }
        public OnOffRange(byte offValue, byte onValue)
        {
            OffValue = offValue;
            OnValue = onValue;
        }
        public override bool IsValid(byte value) 
        {
            return value == OffValue || value == OnValue; 
        }

        public override string[] GetValues() {
            return new string[] { "Off", "On" }; 
        }
        /// <summary>
        /// Only the exact text "Off" maps to OffValue; any other string, including "on" or an empty
        /// one, gives OnValue.
        /// </summary>
        public override byte GetByte(string value) 
        { 
            return value == "Off" ? OffValue : OnValue; 
        }
        /// <summary>
        /// Any byte other than OffValue reads as "On", even one that IsValid rejects. When both
        /// values are equal, every byte reads as "Off".
        /// </summary>
        public override string GetValue(byte value) 
        {
            return value == OffValue ? "Off" : "On"; 
        }
        public override object Clone() 
        {
            return new OnOffRange(OffValue, OnValue); 
        }
    }
}
