/*
 * Describes one selectable analog channel: its number, name, unit, kind, decimal places, hex
 * display, the object dictionary index and subindex it maps to, and the groups it belongs to. The
 * dictionary index follows the chosen axis through UpdateODIndex, which always recomputes from the
 * first-axis base.
 */
using System;
using System.Collections.Generic;

namespace MotionStudio.OscilloScope.Model
{
    /// <summary>
    /// 模拟通道功能
    /// </summary>
    public class AnalogChannelFunction
    {
        /// <summary>
        /// 轴间对象字典索引的间隔（CiA 402）
        /// </summary>
        private const int AxisODIndexOffset = 0x800;
        /// <summary>
        /// The index given at construction, used as-is for axis 1.
        /// </summary>
        private readonly int baseODIndex;

        public AnalogChannelFunction(UInt16 number, string name, string unit, FunctionType funtionType, int scale, int isHex, int odIndex, int odSubIndex, List<int> groups)
        {
            Number = number;
            Name = name;
            Unit = unit;
            FuntionType = funtionType;
            Scale = scale;
            // Any nonzero value counts as hex.
            IsHex = isHex != 0;
            baseODIndex = odIndex;
            ODIndex = odIndex;
            ODSubIndex = odSubIndex;
            Groups = groups;
        }

        /// <summary>
        /// Channels built this way have no dictionary mapping: index, subindex and hex flag are
        /// zero and the group list is empty.
        /// </summary>
        public AnalogChannelFunction(UInt16 number, string name, string unit, FunctionType funtionType, int scale)
            : this(number, name, unit, funtionType, scale, 0, 0, 0, new List<int>())
        {
        }

        #region Propertys
        public UInt16 Number { get; }
        public string Name { get; }
        public string Unit { get; }
        public FunctionType FuntionType { get; }
        /// <summary>
        /// 小数位数
        /// </summary>
        public int Scale { get; }
        public bool IsHex { get; }
        /// <summary>
        /// 当前轴的对象字典索引
        /// </summary>
        public int ODIndex { get; private set; }
        public int ODSubIndex { get; }
        /// <summary>
        /// 所属轴组的索引
        /// </summary>
        public List<int> Groups { get; }
        #endregion

        /// <summary>
        /// 按轴号(从1开始)更新对象字典索引
        /// </summary>
        public void UpdateODIndex(int axis)
        {
            // For example, base 0x2000 gives 0x2000 for axis 1 and 0x2800 for axis 2. Repeated
            // calls do not accumulate.
            ODIndex = baseODIndex + (axis - 1) * AxisODIndexOffset;
        }
    }
}
