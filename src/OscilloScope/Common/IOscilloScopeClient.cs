/*
 * Declares the register access the scope needs from a drive link: single 16- and 32-bit reads and
 * writes, block reads, and a write-then-read exchange, each aimed at one axis. Block methods
 * report how many bytes they read, which MockClient always reports as zero.
 */
namespace MotionStudio.OscilloScope.Common
{
    /// <summary>
    /// 示波器与驱动器通讯的客户端，由宿主程序提供
    /// </summary>
    public interface IOscilloScopeClient
    {
        /// <summary>
        /// 是否已连接驱动器
        /// </summary>
        bool IsConnected { get; }

        ushort ReadAddressValue(ushort addr, int axis);

        uint ReadAddressValue32Bit(ushort addr, int axis);

        /// <summary>
        /// 读取连续的寄存器，返回读取的字节数
        /// </summary>
        uint ReadDataBlock(ushort addr, int registerCount, byte[] buffer, int axis);

        /// <summary>
        /// 先写入寄存器再读取寄存器，返回读取的字节数
        /// </summary>
        uint WriteAndReadDataBlock(ushort writeAddr, int writeCount, byte[] writeBuffer, ushort readAddr, int readCount, byte[] readBuffer, int axis);

        void WriteAddressValue(ushort addr, ushort value, int axis);

        void WriteAddressValue32Bit(ushort addr, uint value, int axis);
    }
}
