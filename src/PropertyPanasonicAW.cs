namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// Special pan-tilt settings of Panasonic cameras.
    /// </summary>
    public class PropertyPanasonicAW
    { 
        public int PTMode { get; set; }

        /// <summary>
        /// The default iris step is 5.
        /// </summary>
        public int IrisStep { get; set; } = 5;
    }
}
