/*
 * Immutable event data for showing or hiding a channel: its index, whether it is digital, and the
 * new visibility.
 */
using System;

namespace MotionStudio.OscilloScope.Model
{
    /// <summary>
    /// 通道可见性改变事件参数
    /// </summary>
    public class ChannelVisibleChangedEventArgs : EventArgs
    {
        public ChannelVisibleChangedEventArgs(int index, bool isDigital, bool visible)
        {
            Index = index;
            IsDigital = isDigital;
            Visible = visible;
        }

        public int Index { get; }
        public bool IsDigital { get; }
        public bool Visible { get; }
    }
}
