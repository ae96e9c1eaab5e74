namespace Alderel.PTZ.Core.Data
{
    /// <summary>
    /// A preset stored in the camera itself.
    /// </summary>
    public class Preset
    {
        public int Position { get; set; }

        public string Name { get; set; }
    }
}
