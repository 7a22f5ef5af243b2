/*
 * Holds one label for a digital channel: its brush, channel number, visibility and vertical
 * position, all freely settable.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace MotionStudio.Controls.Chart
{
    /// <summary>
    /// 数字通道的标签
    /// </summary>
    public class TagItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Brush Brush { get; set; }
        /// <summary>
        /// 数字通道序号
        /// </summary>
        public int Value { get; set; }
        public Visibility Visibility { get; set; }
        /// <summary>
        /// 标签的纵向位置
        /// </summary>
        public double Offset { get; set; }
    }
}
