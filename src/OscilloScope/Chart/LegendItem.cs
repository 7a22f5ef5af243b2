/*
 * Holds one row of the mouse-position readout: a channel's index, axis and name text, its brush,
 * hex flag, visibility, and its value as both a number and text. Index is fixed at construction;
 * every other property can be reassigned.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace MotionStudio.Controls.Chart
{
    /// <summary>
    /// 鼠标处显示的一条数据信息
    /// </summary>
    public class LegendItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public LegendItem(int index, string axis, string name)
        {
            Index = index;
            Axis = axis;
            Name = name;
        }

        public int Index { get; }
        public string Axis { get; set; }
        public string Name { get; set; }
        public Brush Brush { get; set; }
        public bool IsHex { get; set; }
        public Visibility Visibility { get; set; }
        public double Value { get; set; }
        public string ValueString { get; set; }
    }
}
