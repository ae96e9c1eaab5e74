/*
 * A contiguous range from Min to Max, inclusive at both ends, whose values appear as decimal text.
 */
using System;
using System.Collections.Generic;

namespace ALDEREL.PTZ.Core.Extentsion.Range
{
    [Serializable]
    public class MinMaxRange : IValueRange
    {
        public byte Min { get; set; }
        public byte Max { get; set; }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor; Min and Max then both start at 0.
        /// </summary>
        public MinMaxRange() { }
        public MinMaxRange(byte min, byte max)
        {
            Min = min;
            Max = max;
        }
        public override bool IsValid(byte value) 
        {
            return value >= Min && value <= Max;
        }
        public override string[] GetValues()
        {
            var values = new List<string>();
            // An int counter lets the loop stop when Max is 255, where a byte counter would wrap.
            // A range of (0, 255) yields 256 strings, and Min greater than Max yields none.
            for (int i = Min; i <= Max; i++)
            {
                values.Add(i.ToString());
            }
            return values.ToArray(); 
        }
        public override byte GetByte(string value) 
        {
            // Throws on text that is not a number from 0 to 255.
            return byte.Parse(value); 
        }
        public override string GetValue(byte value) 
        {
            return value.ToString(); 
        }
        public override object Clone() 
        {
            return new MinMaxRange(Min, Max); 
        }
    }
}
