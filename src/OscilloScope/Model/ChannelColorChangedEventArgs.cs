/*
 * Immutable event data for a channel colour change: the channel index, the new brush, and whether
 * the channel is digital.
 */
using System;
using System.Windows.Media;

namespace MotionStudio.OscilloScope.Model
{
    /// <summary>
    /// 通道颜色改变事件参数
    /// </summary>
    public class ChannelColorChangedEventArgs : EventArgs
    {
        public ChannelColorChangedEventArgs(int index, Brush brush, bool isDigital)
        {
            Index = index;
            Brush = brush;
            IsDigital = isDigital;
        }

        public int Index { get; }
        public Brush Brush { get; }
        public bool IsDigital { get; }
    }
}
