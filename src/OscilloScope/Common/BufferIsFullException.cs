/*
 * A plain exception carrying a message, for a filled continuous sampling buffer.
 */
using System;

namespace MotionStudio.OscilloScope.Common
{
    /// <summary>
    /// 驱动器连续采样缓冲区已满
    /// </summary>
    public class BufferIsFullException : Exception
    {
        public BufferIsFullException(string message) : base(message)
        {
        }
    }
}
