namespace Alderel.Share
{
    public static class Constants
    {
        /// <summary>
        /// Maps value from 0..srcMax onto dstMin..dstMax with integer division, e.g. 0x3F from
        /// 0..0x3F onto 0..0x18 gives 0x18.
        /// </summary>
        public static int MapTo(int value, int srcMax, int dstMin, int dstMax)
        {
            return dstMin + value * (dstMax - dstMin) / srcMax;
        }
    }
}
