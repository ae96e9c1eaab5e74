namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// Marks this assembly: the Create methods of the protocol bases search the assembly that
    /// defines it.
    /// </summary>
    internal static class Controller
    {
    }
}
