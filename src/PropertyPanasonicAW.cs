namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// 松下摄像机云台特殊属性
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
