/*
 * Shape of a saved capture: the sampling interval and, for each channel, its index, kind, axis,
 * name, colour text, scaling, hex flag and raw values.
 */
using System.Collections.Generic;

namespace MotionStudio.OscilloScope.DataBase
{
    /// <summary>
    /// 保存的采样数据
    /// </summary>
    public class DbModel
    {
        /// <summary>
        /// 采样间隔，单位ms
        /// </summary>
        public double Interval { get; set; }

        public List<DbChannel> Channels { get; set; } = new List<DbChannel>();
    }

    /// <summary>
    /// 保存的通道设置及数据
    /// </summary>
    public class DbChannel
    {
        public int Index { get; set; }
        public bool IsAnalog { get; set; }
        public int Axis { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public double Range { get; set; }
        public double Offset { get; set; }
        public bool IsHex { get; set; }
        /// <summary>
        /// 小数位数
        /// </summary>
        public int Scale { get; set; }
        /// <summary>
        /// Raw integer samples before any scaling by Scale.
        /// </summary>
        public List<int> Values { get; set; } = new List<int>();
    }
}
