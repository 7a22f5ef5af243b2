/*
 * Keeps one channel's drawing settings and its samples as a list of segments, which
 * ChartCoordinate reads by history index. AddPoints starts a new segment with a copy of the given
 * list, while AddPoint grows the last segment. Frame-by-frame and streamed sampling therefore
 * share one store.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MotionStudio.Controls.Chart
{
    /// <summary>
    /// 图表通道：绘图属性及各段历史数据
    /// </summary>
    public class ChartChannel
    {
        /// <summary>
        /// Each inner list is one segment, and its position here is the history index that every
        /// accessor takes.
        /// </summary>
        private readonly List<List<int>> histories = new List<List<int>>();

        public ChartChannel(int index, double range, double offset, Brush brush, bool isHex, int scale)
        {
            Index = index;
            Range = range;
            Offset = offset;
            Brush = brush;
            IsHex = isHex;
            Scale = scale;
        }

        #region Propertys
        public int Index { get; set; }
        /// <summary>
        /// 每格对应的原始数据量程
        /// </summary>
        public double Range { get; set; }
        public double Offset { get; set; }
        public Brush Brush { get; set; }
        public bool IsHex { get; set; }
        /// <summary>
        /// 小数位数
        /// </summary>
        public int Scale { get; set; }
        /// <summary>
        /// 原始数据到显示数值的系数
        /// </summary>
        public double Factor
        {
            // For example, Scale 2 gives 0.01, turning raw 1234 into 12.34.
            get { return Math.Pow(10, -Scale); }
        }
        public bool Visiable { get; set; } = true;
        public int HistoryCount
        {
            get { return histories.Count; }
        }
        #endregion

        /// <summary>
        /// 添加一段新的历史数据
        /// </summary>
        public void AddPoints(List<int> values)
        {
            histories.Add(new List<int>(values));
        }

        /// <summary>
        /// 在最后一段历史数据后追加一个点
        /// </summary>
        public void AddPoint(int value)
        {
            // A point added while no segment exists opens one, so streaming can start on an empty
            // channel.
            if (histories.Count == 0)
            {
                histories.Add(new List<int>());
            }
            histories[histories.Count - 1].Add(value);
        }

        public void RemovePoints(int historyIndex)
        {
            // Out-of-range indexes are ignored. Removing a segment shifts later segments down by
            // one, which changes their history indexes.
            if (historyIndex >= 0 && historyIndex < histories.Count)
            {
                histories.RemoveAt(historyIndex);
            }
        }

        public void Clear()
        {
            histories.Clear();
        }

        /// <summary>
        /// 获取一段历史数据，不存在时为空
        /// </summary>
        public List<int> GetHistory(int historyIndex)
        {
            if (historyIndex >= 0 && historyIndex < histories.Count)
            {
                // The stored list itself is returned, so changes made through it alter the
                // channel. A missing index gets a new empty list instead.
                return histories[historyIndex];
            }
            return new List<int>();
        }

        public int GetHistoryCount(int historyIndex)
        {
            return GetHistory(historyIndex).Count;
        }

        public double GetHistoryValue(int historyIndex, int pointIndex)
        {
            // Unlike GetHistory, this does not check the indexes; an index out of range throws
            // ArgumentOutOfRangeException.
            return histories[historyIndex][pointIndex];
        }

        public int GetSize()
        {
            // Total number of points across all segments.
            int size = 0;
            foreach (var history in histories)
            {
                size += history.Count;
            }
            return size;
        }
    }
}
