// 伺服驱动器的替身（stand-in）：驱动器是一台设备，这里不重建它。
// VirtualDrive 保存一张寄存器表，按 OscilloScopeInternal 写入的配置回答示波器协议：
// 单帧采样(7099)、连续采样缓冲区(6826)、实时值读取与停止(7918)。
// 波形由时间和通道计算：模拟通道为正弦波，数字通道为方波。
using System;
using System.Diagnostics;
using MotionStudio.OscilloScope.Common;

namespace MotionStudio.OscilloScope.Stubs
{
    public class VirtualDrive : IOscilloScopeClient
    {
        #region 寄存器地址
        private const ushort StateAddress = 40468;
        private const ushort CommandAddress = 40474;
        private const ushort IntervalAddress = 40475;
        private const ushort FrameSizeAddress = 40477;
        private const ushort LiveAnalogAddress = 40480;
        private const ushort LiveDigitalAddress = 40494;
        private const ushort ReadTotalAddress = 40528;
        private const ushort ReadyCountAddress = 40532;
        private const ushort BlockSizeAddress = 40536;
        private const ushort DigitalFunctionAddress = 40543;
        private const ushort DataAddress = 0x4000;
        #endregion

        #region 命令
        private const ushort TakeFrame = 7099;
        private const ushort StartBuffer = 6826;
        private const ushort StopSample = 7918;
        #endregion

        private const int AnalogSlotCount = 8;
        private const int DigitalSlotCount = 16;
        /// <summary>
        /// 连续采样缓冲区可容纳的寄存器数
        /// </summary>
        private const int BufferCapacity = 8192;
        /// <summary>
        /// 采样间隔寄存器的单位(ms)
        /// </summary>
        private const double BasePeriod = 0.125;

        private readonly ushort[] registers = new ushort[65536];
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly object sync = new object();
        private byte[] frame = new byte[0];
        /// <summary>
        /// 连续采样开始的时刻(ms)，未开始时为-1
        /// </summary>
        private double bufferStart = -1;

        public VirtualDrive()
        {
            IsConnected = true;
            registers[FrameSizeAddress] = 2048;
            registers[BlockSizeAddress] = 120;
        }

        public bool IsConnected { get; set; }

        private double Now
        {
            get { return clock.Elapsed.TotalMilliseconds; }
        }

        private double Interval
        {
            get { return Math.Max((int)registers[IntervalAddress], 1) * BasePeriod; }
        }

        public ushort ReadAddressValue(ushort addr, int axis)
        {
            lock (sync)
            {
                return addr == LiveDigitalAddress ? DigitalBits(Now) : registers[addr];
            }
        }

        public uint ReadAddressValue32Bit(ushort addr, int axis)
        {
            lock (sync)
            {
                return (uint)(registers[addr] << 16 | registers[addr + 1]);
            }
        }

        public uint ReadDataBlock(ushort addr, int registerCount, byte[] buffer, int axis)
        {
            lock (sync)
            {
                int count = registerCount * 2;
                if (addr == LiveAnalogAddress)
                {
                    // 每个模拟通道4个字节
                    for (int slot = 0; slot < registerCount / 2; slot++)
                    {
                        WriteInt32(buffer, slot * 4, AnalogValue(slot, Now));
                    }
                }
                else if (addr >= DataAddress)
                {
                    int offset = (addr - DataAddress) * 2;
                    if (offset + count > frame.Length)
                    {
                        return 0;
                    }
                    Array.Copy(frame, offset, buffer, 0, count);
                }
                else
                {
                    for (int i = 0; i < registerCount; i++)
                    {
                        WriteUInt16(buffer, i * 2, registers[addr + i]);
                    }
                }
                return (uint)count;
            }
        }

        public uint WriteAndReadDataBlock(ushort writeAddr, int writeCount, byte[] writeBuffer, ushort readAddr, int readCount, byte[] readBuffer, int axis)
        {
            lock (sync)
            {
                for (int i = 0; i < writeCount; i++)
                {
                    registers[writeAddr + i] = (ushort)(writeBuffer[i * 2] << 8 | writeBuffer[i * 2 + 1]);
                }
                // 缓冲区中尚未读取的寄存器数
                int pointRegisters = PointRegisterCount();
                long readTotal = (uint)(registers[ReadTotalAddress] << 16 | registers[ReadTotalAddress + 1]);
                long ready = bufferStart < 0 || pointRegisters == 0 ? 0 : Math.Max(0, (long)((Now - bufferStart) / Interval) * pointRegisters - readTotal);
                if (readAddr == ReadyCountAddress)
                {
                    WriteUInt16(readBuffer, 0, ready > BufferCapacity ? (ushort)0xFFFF : (ushort)ready);
                    return 2;
                }
                if (readAddr != DataAddress || ready < readCount)
                {
                    return 0;
                }
                long firstPoint = readTotal / pointRegisters;
                for (int point = 0; point < readCount / pointRegisters; point++)
                {
                    WritePoint(readBuffer, point * pointRegisters * 2, bufferStart + (firstPoint + point) * Interval);
                }
                return (uint)(readCount * 2);
            }
        }

        public void WriteAddressValue(ushort addr, ushort value, int axis)
        {
            lock (sync)
            {
                registers[addr] = value;
                if (addr != CommandAddress)
                {
                    return;
                }
                if (value == TakeFrame)
                {
                    frame = CaptureFrame();
                    registers[StateAddress] |= 1;
                }
                else if (value == StartBuffer)
                {
                    bufferStart = Now;
                }
                else if (value == StopSample)
                {
                    bufferStart = -1;
                    registers[StateAddress] &= 0xFFFE;
                }
            }
        }

        public void WriteAddressValue32Bit(ushort addr, uint value, int axis)
        {
            lock (sync)
            {
                registers[addr] = (ushort)(value >> 16);
                registers[addr + 1] = (ushort)value;
            }
        }

        /// <summary>
        /// 采集一帧：帧大小寄存器给出的寄存器数，按采样间隔依次排列各点
        /// </summary>
        private byte[] CaptureFrame()
        {
            int pointRegisters = PointRegisterCount();
            byte[] data = new byte[registers[FrameSizeAddress] * 2];
            double start = Now;
            for (int point = 0; pointRegisters > 0 && point < registers[FrameSizeAddress] / pointRegisters; point++)
            {
                WritePoint(data, point * pointRegisters * 2, start + point * Interval);
            }
            return data;
        }

        /// <summary>
        /// 一个采样点：启用的模拟通道（大端，32位通道占两个寄存器），再加一个数字通道位的寄存器
        /// </summary>
        private void WritePoint(byte[] buffer, int offset, double time)
        {
            for (int slot = 0; slot < AnalogSlotCount; slot++)
            {
                ushort config = registers[AnalogChannelAddress(slot)];
                if ((config & 0xFFF) == 0)
                {
                    continue;
                }
                if ((config & 0x8000) != 0)
                {
                    WriteInt32(buffer, offset, AnalogValue(slot, time));
                    offset += 4;
                }
                else
                {
                    WriteUInt16(buffer, offset, (ushort)AnalogValue(slot, time));
                    offset += 2;
                }
            }
            if (IsDigitalEnabled())
            {
                WriteUInt16(buffer, offset, DigitalBits(time));
            }
        }

        private int PointRegisterCount()
        {
            int count = IsDigitalEnabled() ? 1 : 0;
            for (int slot = 0; slot < AnalogSlotCount; slot++)
            {
                ushort config = registers[AnalogChannelAddress(slot)];
                if ((config & 0xFFF) != 0)
                {
                    count += (config & 0x8000) != 0 ? 2 : 1;
                }
            }
            return count;
        }

        private bool IsDigitalEnabled()
        {
            for (int channel = 0; channel < DigitalSlotCount; channel++)
            {
                if ((registers[DigitalFunctionAddress + 1 + channel] & 0xFFF) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static ushort AnalogChannelAddress(int slot)
        {
            return (ushort)(slot < 4 ? 40448 + slot : 40469 + slot - 4);
        }

        /// <summary>
        /// 模拟通道的正弦波：幅值随通道、周期随功能码、相位随轴号变化
        /// </summary>
        private int AnalogValue(int slot, double time)
        {
            ushort config = registers[AnalogChannelAddress(slot)];
            int function = config & 0xFFF;
            if (function == 0)
            {
                return 0;
            }
            int axis = config >> 12 & 0x7;
            return (int)Math.Round(1000 * (slot + 1) * Math.Sin(2 * Math.PI * time / (10 * function) + axis));
        }

        /// <summary>
        /// 数字通道的方波：第k个通道为位k，半周期随通道和功能码变化
        /// </summary>
        private ushort DigitalBits(double time)
        {
            int bits = 0;
            for (int channel = 0; channel < DigitalSlotCount; channel++)
            {
                int function = registers[DigitalFunctionAddress + 1 + channel] & 0xFFF;
                if (function != 0 && (long)Math.Floor(time / (5.0 * function * (channel + 1))) % 2 == 1)
                {
                    bits |= 1 << channel;
                }
            }
            return (ushort)bits;
        }

        private static void WriteUInt16(byte[] buffer, int offset, ushort value)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        private static void WriteInt32(byte[] buffer, int offset, int value)
        {
            WriteUInt16(buffer, offset, (ushort)(value >> 16));
            WriteUInt16(buffer, offset + 2, (ushort)value);
        }
    }
}
