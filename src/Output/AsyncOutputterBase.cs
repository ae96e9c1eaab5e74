namespace ALDEREL.PTZ.Core.Output
{
    /// <summary>
    /// The link to the camera that the caller hands in, such as a serial port. Writes go out as
    /// given; reads return what has arrived so far.
    /// </summary>
    public abstract class AsyncOutputterBase
    {
        public abstract void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Copies up to count received bytes into buffer at offset and returns how many were
        /// copied, 0 when nothing has arrived.
        /// </summary>
        public abstract int Read(byte[] buffer, int offset, int count);
    }
}
