namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// Pan/tilt and zoom directions as they travel in the free-move bytes. East, South, West and
    /// North are 0 to 3, and 0xFF means no direction.
    /// </summary>
    public enum Direction
    {
        East = 0,
        South = 1,
        West = 2,
        North = 3,
        SouthEast = 4,
        SouthWest = 5,
        NorthEast = 6,
        NorthWest = 7,
        ZoomIn = 8,
        ZoomOut = 9,
        Invalid = 0xFF
    }
}
