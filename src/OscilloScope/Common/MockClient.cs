/*
 * Stands in for a drive when viewing saved data. It reports itself disconnected, every read
 * returns zero without touching any buffer, and writes do nothing.
 */
namespace MotionStudio.OscilloScope.Common
{
    /// <summary>
    /// 离线查看时使用的客户端：从不连接，读取为0，写入被忽略
    /// </summary>
    public class MockClient : IOscilloScopeClient
    {
        public bool IsConnected
        {
            get { return false; }
        }

        public ushort ReadAddressValue(ushort addr, int axis)
        {
            return 0;
        }

        public uint ReadAddressValue32Bit(ushort addr, int axis)
        {
            return 0;
        }

        /// <summary>
        /// Zero bytes read, so callers receive an empty block.
        /// </summary>
        public uint ReadDataBlock(ushort addr, int registerCount, byte[] buffer, int axis)
        {
            return 0;
        }

        public uint WriteAndReadDataBlock(ushort writeAddr, int writeCount, byte[] writeBuffer, ushort readAddr, int readCount, byte[] readBuffer, int axis)
        {
            return 0;
        }

        public void WriteAddressValue(ushort addr, ushort value, int axis)
        {
        }

        public void WriteAddressValue32Bit(ushort addr, uint value, int axis)
        {
        }
    }
}
