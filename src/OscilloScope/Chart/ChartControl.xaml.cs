/*
 * Hosts an oscilloscope-style chart made of an analog plot, a digital plot, X and Y axes and two
 * scroll bars, and keeps each channel's settings in dictionaries keyed by channel index. Data
 * comes in through AddPoint/AddPoints and is drawn only when Refresh runs. Refresh measures a
 * scrollable area from the data (CaculateAreaSize), clamps locationX/locationY, and updates the
 * scroll bars while isScrollHang is set so their handlers stay quiet. It then hands the view's
 * left and top edges to the axes and plots. Mouse gestures drive rectangle zoom (saved on
 * zoomHistory), Ctrl/Alt cursor placement and right-button panning. Cursors are kept as area
 * positions and mapped to adorners that are created in OnLoaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Media.Animation;
using MotionStudio.Plot;

namespace MotionStudio.Controls.Chart
{
    /// <summary>
    /// Interaction logic for ChartControl.xaml
    /// </summary>
    public partial class ChartControl : UserControl
    {
        #region 事件
        /// <summary>
        /// 游标改变事件
        /// </summary>
        public event EventHandler CursorChanged;
        /// <summary>
        /// 缩放事件
        /// </summary>
        public event EventHandler<ZoomChangedEventArgs> ZoomChanged;

        /// <summary>
        /// Raised by SetSelectedChannelIndex on every call, including when a left click on the
        /// analog plot hits a curve; it fires even when the index did not change.
        /// </summary>
        public event EventHandler SelectionChanged;
        #endregion

        /// <summary>
        /// Wires the size, mouse, wheel, scroll and load handlers. The analog plot gets selection,
        /// zoom, cursor and drag handling, while the digital plot only gets cursor placement and
        /// legend tracking.
        /// </summary>
        public ChartControl()
        {
            // Must run before the subscriptions below, because chartAnalog, chartDigital, hScroll
            // and vScroll come from the XAML and are null until it has run.
            InitializeComponent();

            //事件初始化
            SizeChanged += new SizeChangedEventHandler(OnSizeChanged);

            // Any press anywhere inside the control first takes keyboard focus for the control.
            MouseDown += new MouseButtonEventHandler(OnChartMouseDown);

            // Mouse up and mouse leave are only hooked on the analog plot, so a zoom rectangle or
            // a right-button drag can only end there.
            chartAnalog.MouseDown += new MouseButtonEventHandler(OnMouseDown);
            chartAnalog.MouseMove += new MouseEventHandler(OnMouseMove);
            chartAnalog.MouseUp += new MouseButtonEventHandler(OnMouseUp);
            chartAnalog.MouseLeave += new MouseEventHandler(OnMouseLeave);

            // The digital plot has no MouseUp handler; it takes part in cursor placement and
            // legend tracking only.
            chartDigital.MouseDown += new MouseButtonEventHandler(OnDigitalMouseDown);
            chartDigital.MouseMove += new MouseEventHandler(OnDigitalMouseMove);
            chartDigital.MouseLeave += new MouseEventHandler(OnDigitalMouseLeave);

            // A double-click with exactly the zoom modifier pops one zoom level, through ZoomOut.
            chartAnalog.MouseDoubleClick += new MouseButtonEventHandler(OnMouseDoubleClick);

            // Both handlers copy the bar value into locationX/locationY and redraw, unless
            // isScrollHang or zoomActive is set.
            hScroll.ValueChanged += new RoutedPropertyChangedEventHandler<double>(OnHScrollValueChanged);
            vScroll.ValueChanged += new RoutedPropertyChangedEventHandler<double>(OnVScrollValueChanged);

            // The wheel is handled on the whole control: with no modifier it scrolls vertically,
            // with Shift it scrolls horizontally.
            MouseWheel += new MouseWheelEventHandler(MouseWheelHandler);

            // The click-cursor adorners need the adorner layer, which is found only once the
            // control is in the visual tree, so they are built on Loaded.
            Loaded += new RoutedEventHandler(OnLoaded);
            // The control subscribes to its own zoom event so the four cursors are rescaled after
            // every zoom in or out.
            ZoomChanged += new EventHandler<ZoomChangedEventArgs>(OnZoomChanged);
        }

        #region 公用接口

        #region 模拟通道
        /// <summary>
        /// 增加模拟通道
        /// </summary>
        /// <param name="index">模拟通道的序号</param>
        /// <param name="range">模拟通道的量程</param>
        /// <param name="offset">模拟通道的偏移量</param>
        /// <param name="brush">模拟通道波形的画笔</param>
        /// <param name="isHex">模拟通道的数据格式是否为16进制</param>
        public void AddAnalogChannel(int index, double range, double offset, Brush brush, bool isHex)
        {
            // An existing index is updated in place, so its collected data is kept. Range and
            // offset are stored exactly as given here, while SetAnalogRange/SetAnalogOffset divide
            // by the channel's Factor.
            if (analogChannels.ContainsKey(index))
            {
                analogChannels[index].Index = index;
                analogChannels[index].Range = range;
                analogChannels[index].Offset = offset;
                analogChannels[index].Brush = brush;
                analogChannels[index].IsHex = isHex;
            }
            else
            {
                // The indexer assignment adds the key. No legend is created; AddLegend must be
                // called separately for the mouse-trace display.
                analogChannels[index] = new ChartChannel(index, range, offset, brush, isHex, 0);
            }
        }

        /// <summary>
        /// 移除模拟通道
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAnalogChannel(int index)
        {
            // Only the channel entry is removed. Its legend, its history flags and, when it is the
            // scale channel, the Y-axis scale fields all keep their values.
            if (analogChannels.ContainsKey(index))
            {
                analogChannels.Remove(index);
            }
        }

        /// <summary>
        /// 设置模拟通道的量程
        /// </summary>
        /// <param name="index">模拟通道的序号</param>
        /// <param name="range">设置的量程值</param>
        public void SetAnalogRange(int index, double range)
        {
            if (analogChannels.ContainsKey(index))
            {
                // The stored range is the given range divided by Factor, and GetAnalogRange
                // multiplies it back. For example, with Factor 2, SetAnalogRange(i, 10) stores 5
                // and GetAnalogRange returns 10.
                analogChannels[index].Range = range / analogChannels[index].Factor;

                // The Y axis reads its labels from the scale* snapshot fields rather than from the
                // channel, so the snapshot is updated here for the scale channel only.
                if (index == scaleChannelIndex)
                {
                    scaleRange = analogChannels[index].Range;
                }
            }
        }

        /// <summary>
        /// 设置模拟通道的偏移量
        /// </summary>
        /// <param name="index">模拟通道的序号</param>
        /// <param name="offset">设置的偏移量值</param>
        public void SetAnalogOffset(int index, double offset)
        {
            if (analogChannels.ContainsKey(index))
            {
                // Same conversion as the range: the offset is kept in units divided by Factor, and
                // the Y axis and GetAnalogOffset multiply by it again.
                analogChannels[index].Offset = offset / analogChannels[index].Factor;
                if (index == scaleChannelIndex)
                {
                    scaleOffset = analogChannels[index].Offset;
                }
            }
        }

        /// <summary>
        /// 设置模拟通道的画笔
        /// </summary>
        /// <param name="index">模拟通道的序号</param>
        /// <param name="brush">设置的画笔值</param>
        public void SetAnalogBrush(int index, Brush brush)
        {
            if (analogChannels.ContainsKey(index))
            {
                analogChannels[index].Brush = brush;
            }
        }

        /// <summary>
        /// 设置模拟通道的数据格式
        /// </summary>
        /// <param name="index">模拟通道的序号</param>
        /// <param name="isHex">设置的数据格式，true表示16进制，false表示10进制</param>
        public void SetAnalogIsHex(int index, bool isHex)
        {
            if (analogChannels.ContainsKey(index))
            {
                // When this is the scale channel, its hex flag is mirrored into scaleIsHex so the
                // Y-axis labels switch format at the next Refresh.
                analogChannels[index].IsHex = isHex;
                if (index == scaleChannelIndex)
                {
                    scaleIsHex = isHex;
                }
            }
        }

        /// <summary>
        /// 设置模拟通道的数据缩放值
        /// </summary>
        /// <param name="index">模拟通道的序号</param>
        /// <param name="scale">设置的缩放值</param>
        public void SetAnalogScale(int index, int scale)
        {
            if (analogChannels.ContainsKey(index))
            {
                // MoveLegend uses Scale both as a power-of-ten divisor and as the number of
                // decimals. With Scale 2, a raw 1234 is shown as 12.34 using format F2.
                analogChannels[index].Scale = scale;
            }
        }

        /// <summary>
        /// 设置模拟通道波形是否可见
        /// </summary>
        /// <param name="index">模拟通道的序号</param>
        /// <param name="visiable">是否可见</param>
        public void SetAnalogVisiable(int index, bool visiable)
        {
            // Hiding a channel only flags it for the plot; the channel's data stays.
            if (analogChannels.ContainsKey(index))
            {
                analogChannels[index].Visiable = visiable;
            }
            // The analog legend key is the channel index itself, and its visibility follows even
            // if no channel with that index is registered.
            if (legends.ContainsKey(index))
            {
                legends[index].Visibility = visiable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        #endregion

        #region 数字通道

        /// <summary>
        /// 增加数字通道
        /// </summary>
        /// <param name="index">数字通道的序号</param>
        /// <param name="range">数字通道的量程</param>
        /// <param name="offset">数字通道的偏移量</param>
        /// <param name="brush">数字通道波形的画笔</param>
        public void AddDigitalChannel(int index, double range, double offset, Brush brush)
        {
            // For an existing index, only the settings change and no second tag is added, so tags
            // holds one TagItem per digital channel.
            if (digitalChannels.ContainsKey(index))
            {
                digitalChannels[index].Index = index;
                digitalChannels[index].Range = range;
                digitalChannels[index].Brush = brush;
                digitalChannels[index].Offset = offset;
            }
            else
            {
                // A new digital channel also gets a TagItem whose Value is the channel index.
                // Refresh places that tag next to the trace, and RemoveDigitalChannel and
                // SetDigitalBrush find it again by that Value.
                digitalChannels[index] = new ChartChannel(index, range, offset, brush, false, 0);
                TagItem item = new TagItem();
                item.Brush = brush;
                item.Value = index;
                tags.Add(item);
            }
        }

        /// <summary>
        /// 移除数字通道
        /// </summary>
        /// <param name="index">数字通道的序号</param>
        public void RemoveDigitalChannel(int index)
        {
            if (digitalChannels.ContainsKey(index))
            {
                digitalChannels.Remove(index);
                // Only the first matching tag is removed. The break stops the loop before it keeps
                // indexing a collection that just shrank.
                for (int i = 0; i < tags.Count; ++i)
                {
                    if (tags[i].Value.Equals(index))
                    {
                        tags.Remove(tags[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 设置数字通道的画笔
        /// </summary>
        /// <param name="index">数字通道的序号</param>
        /// <param name="brush">设置的画笔值</param>
        public void SetDigitalBrush(int index, Brush brush)
        {
            // The tag brush is kept equal to the channel brush so that the label next to the
            // digital trace matches its colour.
            if (digitalChannels.ContainsKey(index))
            {
                digitalChannels[index].Brush = brush;
                for (int i = 0; i < tags.Count; ++i)
                {
                    if (tags[i].Value.Equals(index))
                    {
                        tags[i].Brush = brush;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 设置数字通道波形是否可见
        /// </summary>
        /// <param name="index">数字通道的序号</param>
        /// <param name="visiable">是否可见</param>
        public void SetDigitalVisiable(int index, bool visiable)
        {
            if (digitalChannels.ContainsKey(index))
            {
                // The flag is stored only for a registered channel, but the legend below is
                // updated in either case.
                digitalChannels[index].Visiable = visiable;
            }
            // Digital legends share the legends dictionary with analog ones, offset by
            // DigitalChannlIndex. For example, digital channel 3 uses key 1003, so analog keys
            // below 1000 never clash with it.
            int legendKey = index + DigitalChannlIndex;
            if (legends.ContainsKey(legendKey))
            {
                // A digital legend is shown only when the digital panel itself is visible and the
                // channel is visible.
                legends[legendKey].Visibility = digitalChartVisiable && visiable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        #endregion

        #region 模拟通道组
        /// <summary>
        /// 增加模拟通道组
        /// </summary>
        /// <param name="index">模拟通道组的序号</param>
        /// <param name="groupName">模拟通道组的名字</param>
        public void AddAnalogGroup(int index, string groupName)
        {
            // Adding an existing group index replaces its name instead of throwing, as
            // Dictionary.Add would.
            if (channelGroups.ContainsKey(index))
            {
                channelGroups[index] = groupName;
            }
            else
            {
                channelGroups.Add(index, groupName);
            }
        }

        /// <summary>
        /// 移除一个模拟通道组
        /// </summary>
        /// <param name="index">模拟通道组的序号</param>
        public void RemoveAnalogGroup(int index)
        {
            if (channelGroups.ContainsKey(index))
            {
                channelGroups.Remove(index);
            }
        }

        /// <summary>
        /// 清除全部模拟通道组
        /// </summary>
        public void ClearAnalogGroup()
        {
            channelGroups.Clear();
        }
        #endregion

        #region 通用
        /// <summary>
        /// 添加数据点
        /// </summary>
        /// <param name="index">数字通道或者模拟通道的序号</param>
        /// <param name="value">数据点</param>
        /// <param name="isAnalog">是否为模拟通道数据</param>
        public void AddPoint(int index, int value, bool isAnalog)
        {
            // Chooses the analog or the digital map; a point for an unregistered index is dropped
            // without notice.
            Dictionary<int, ChartChannel> channels = isAnalog ? analogChannels : digitalChannels;
            if (channels.ContainsKey(index))
            {
                // The point is only stored; it appears on screen at the next Refresh.
                channels[index].AddPoint(value);
            }
        }

        /// <summary>
        /// 添加数据点
        /// </summary>
        /// <param name="index">数字通道或者模拟通道的序号</param>
        /// <param name="values">通道的数据点</param>
        /// <param name="isAnalog">是否为模拟通道数据</param>
        public void AddPoints(int index, List<int> values, bool isAnalog)
        {
            // The whole list is passed to the channel. As with AddPoint, an unknown index is
            // ignored.
            Dictionary<int, ChartChannel> channels = isAnalog ? analogChannels : digitalChannels;
            if (channels.ContainsKey(index))
            {
                channels[index].AddPoints(values);
            }
        }

        /// <summary>
        /// 移除一定长度的数据点，从起始点开始移除
        /// </summary>
        /// <param name="channelIndex">通道序号</param>
        /// <param name="historyIndex">历史数据序号</param>
        public void RemovePoints(int channelIndex, int historyIndex, bool isAnalog = true)
        {
            // Defaults to the analog map when isAnalog is omitted; an unknown channel index is
            // ignored.
            Dictionary<int, ChartChannel> channels = isAnalog ? analogChannels : digitalChannels;
            if (channels.ContainsKey(channelIndex))
            {
                channels[channelIndex].RemovePoints(historyIndex);
            }
        }

        /// <summary>
        /// 刷新所有绘图区域。
        /// </summary>
        public void Refresh()
        {
            // The parameterless form uses Scroll, which recomputes the area and honours the point
            // and value tracking flags.
            Refresh(ChartRefreshOperation.Scroll);
        }

        /// <summary>
        /// 刷新所有绘图区域。
        /// </summary>
        /// <param name="operation">刷新类型，参见ChartRefreshOperation</param>
        public void Refresh(ChartRefreshOperation operation)
        {
            // While SetEnableRefresh(false) is in effect, every refresh returns at once, including
            // those from scrolling, resizing and zooming.
            if (!enableRefresh)
            {
                return;
            }
            // Before layout, ActualWidth and ActualHeight are 0. Nothing is computed until the
            // analog plot is more than one pixel in each direction, because the area math divides
            // the screen into those sizes.
            if (chartAnalog.ActualHeight <= 1 || chartAnalog.ActualWidth <= 1)
            {
                return;
            }
            // pointPositionMin becomes the left edge of the view in area pixels, and
            // valuePositionMax becomes the area Y position shown at the top edge.
            double valuePositionMax = 0;
            double pointPositionMin = 0;
            switch (operation)
            {
                // Clear and Scroll take the same path: the area is rebuilt from the data, and the
                // view follows the newest data when tracking is on.
                case ChartRefreshOperation.Clear:
                    RefreshArea(out pointPositionMin, out valuePositionMax);
                    break;
                case ChartRefreshOperation.Scroll:
                    RefreshArea(out pointPositionMin, out valuePositionMax);
                    break;
                // The area is recomputed with both tracking flags turned off, so the view only
                // gets clamped instead of jumping. The flags are restored afterwards; resize and
                // panel toggling use this path.
                case ChartRefreshOperation.Refresh:
                    bool tmpTrace = valueTrace;
                    bool tmpPoint = pointTrace;
                    valueTrace = false;
                    pointTrace = false;
                    RefreshArea(out pointPositionMin, out valuePositionMax);
                    valueTrace = tmpTrace;
                    pointTrace = tmpPoint;
                    break;
                // Depends on zoomStartPoint and zoomStartValueLocation, which ZoomIn(Rect, Rect)
                // sets before it sends this operation.
                case ChartRefreshOperation.ZoomIn:
                    RefreshZoom(out pointPositionMin, out valuePositionMax);
                    break;
                case ChartRefreshOperation.ZoomOut:
                    {
                        // Stack.Pop throws on an empty stack. ZoomOut sends this operation only
                        // when zoomHistory holds at least one entry.
                        var zoom = zoomHistory.Pop();
                        // Restores the point range, the horizontal offset and every analog
                        // channel's range as they were before that zoom step.
                        SetPointRange(zoom.PointRange);
                        locationX = zoom.LocationX;
                        foreach (var channel in analogChannels)
                        {
                            channel.Value.Range = zoom.ValueRanges[channel.Key];
                        }
                        locationY = zoom.LocationY;
                        // Same height and width basis as RefreshArea and RefreshZoom, so the
                        // restored view lines up with later refreshes.
                        double height = chartAnalog.ActualHeight - 1, width = chartAnalog.ActualWidth;
                        double valuePositionMaxOut = 0, valuePositionMinOut = 0, pointPositionMaxOut = 0, pointPositionMinOut = 0;
                        CaculateAreaSize(analogChannels.Values, divHeight, pointRange, divWidth, height, width,
                            out valuePositionMaxOut, out valuePositionMinOut, out pointPositionMaxOut, out pointPositionMinOut);
                        // Keeps the view inside the area. For example, with area 0..2000, width
                        // 800 and locationX 1500, locationX becomes 1200.
                        if (pointPositionMinOut + locationX + width > pointPositionMaxOut)
                        {
                            locationX = pointPositionMaxOut - width - pointPositionMinOut;
                        }
                        // A data area narrower than the stored offset can drive the value
                        // negative, so it is floored at 0.
                        if (locationX < 0)
                        {
                            locationX = 0;
                        }
                        // isScrollHang stays set while the bars are rewritten, so
                        // OnHScrollValueChanged/OnVScrollValueChanged ignore the resulting
                        // ValueChanged events instead of running Refresh again.
                        isScrollHang = true;
                        hScroll.Maximum = pointPositionMaxOut - pointPositionMinOut - width;
                        hScroll.ViewportSize = width;
                        hScroll.Value = locationX;
                        // Vertical clamping works the same way: the top overflow is checked first,
                        // and the negative case only when the top one did not apply.
                        if (locationY + valuePositionMinOut + height > valuePositionMaxOut)
                        {
                            locationY = valuePositionMaxOut - height - valuePositionMinOut;
                        }
                        else if (locationY < 0)
                        {
                            locationY = 0;
                        }
                        vScroll.ViewportSize = height;
                        vScroll.Value = locationY;
                        vScroll.Maximum = valuePositionMaxOut - valuePositionMinOut - height;
                        isScrollHang = false;
                        // Output edges: the view's left edge is locationX, and its top edge is the
                        // area top minus the vertical scroll offset.
                        pointPositionMin = locationX;
                        valuePositionMax = valuePositionMaxOut - locationY;
                        // lastAreaYMin/lastAreaYMax record the area frame that the value cursors,
                        // GetY and GetYCoordinate convert against.
                        lastAreaYMin = valuePositionMinOut;
                        lastAreaYMax = valuePositionMaxOut;
                        // The scale snapshot is re-read so the Y-axis labels use the restored
                        // range.
                        SetScaleChannel(scaleChannelIndex);
                        // The popped ZoomProperty is sent with Direction.Out, and OnZoomChanged
                        // multiplies the cursors by its rates to undo the zoom-in scaling.
                        ZoomChangedEventArgs e = new ZoomChangedEventArgs(Direction.Out, zoom);
                        if (ZoomChanged != null)
                        {
                            ZoomChanged(this, e);
                        }
                    }
                    break;
                // Scroll-only changes reuse the last area frame instead of measuring the data
                // again. Only the offsets move.
                case ChartRefreshOperation.LocationXChanged:
                    pointPositionMin = locationX; valuePositionMax = lastAreaYMax - locationY;
                    break;
                case ChartRefreshOperation.LocationYChanged:
                    pointPositionMin = locationX; valuePositionMax = lastAreaYMax - locationY;
                    break;
                default:
                    break;
            }
            // The Y axis gets the top edge and the scale channel's range and offset multiplied
            // back by scaleFactor, so its labels are in caller units with one label step per
            // divHeight.
            chartAxisY.Refresh(valuePositionMax, scaleRange * scaleFactor, divHeight, scaleBrush, scaleOffset * scaleFactor, scaleIsHex);
            // X-axis labels are time: each division covers pointRange points of timeInterval each.
            // For example, 10 points at 1 ms give 10 per division.
            chartAxisX.Refresh(pointPositionMin, pointRange * timeInterval, divWidth, Brushes.Black);
            // The analog plot gets the same left edge, horizontal scale and top edge as the axes,
            // then redraws every analog channel together with the history visibility map.
            chartAnalog.SetPointProperty(pointPositionMin, pointRange, divWidth);
            chartAnalog.SetValueProperty(valuePositionMax, divHeight);
            chartAnalog.Refresh(analogChannels.Values, historyVisiable);

            // The digital plot is drawn only while its panel is shown; it shares the horizontal
            // position with the analog plot but never scrolls vertically.
            if (digitalChartVisiable)
            {
                // The digital top edge is fixed by the channel count. For example, 3 channels at
                // divHeight 23 give 74.
                valuePositionMax = digitalChannels.Count * divHeight + 5;
                foreach (var item in tags)
                {
                    item.Visibility = System.Windows.Visibility.Visible;
                    // Each tag is set at the top edge minus the channel offset in divisions plus
                    // 8. For example, with offset 2, range 1 and divHeight 23, the tag is at 74 -
                    // (46 + 8) = 20. The digitalChannels indexer requires that every tag's Value
                    // is still a channel index.
                    item.Offset = valuePositionMax - (digitalChannels[item.Value].Offset / digitalChannels[item.Value].Range * GetDivHeight() + 8);
                }
                chartDigital.SetPointProperty(pointPositionMin, pointRange, divWidth);
                chartDigital.SetValueProperty(valuePositionMax, divHeight);
                chartDigital.Refresh(digitalChannels.Values, historyVisiable);
            }
        }

        /// <summary>
        /// Computes the area at the new zoom level and places the view so that the zoom rectangle's
        /// left and top edges become the view's left and top edges. The area is extended when the
        /// data does not reach that far.
        /// </summary>
        private void RefreshZoom(out double pointPositionMin, out double valuePositionMax)
        {
            double height = chartAnalog.ActualHeight - 1, width = chartAnalog.ActualWidth;
            double valuePositionMaxOut = 0, valuePositionMinOut = 0, pointPositionMaxOut = 0, pointPositionMinOut = 0;
            CaculateAreaSize(analogChannels.Values, divHeight, pointRange, divWidth, height, width,
                out valuePositionMaxOut, out valuePositionMinOut, out pointPositionMaxOut, out pointPositionMinOut);
            // zoomStartPoint is in data points and pointRange has already been scaled by the zoom.
            // For example, 50 points at pointRange 5 and divWidth 36 give locationX 360.
            locationX = zoomStartPoint / pointRange * divWidth;
            // If the selection starts near the end of the data, the area is widened so the scroll
            // bar can still hold the view at that position.
            if (locationX + width > pointPositionMaxOut)
            {
                pointPositionMaxOut = locationX + width;
            }
            hScroll.ViewportSize = width;
            hScroll.Maximum = pointPositionMaxOut - pointPositionMinOut - width;
            isScrollHang = true;
            hScroll.Value = locationX;
            isScrollHang = false;

            // Extends the area downward so that a full screen fits below the selection's top edge.
            if (zoomStartValueLocation - (height - 1) < valuePositionMinOut)
            {
                valuePositionMinOut = zoomStartValueLocation - (height - 1);
            }
            // Extends the area upward when the selection's top edge lies above the current area.
            if (zoomStartValueLocation > valuePositionMaxOut)
            {
                valuePositionMaxOut = zoomStartValueLocation;
            }
            // locationY is measured downward from the area top. For example, with area top 200 and
            // selection top 150, locationY is 50.
            locationY = valuePositionMaxOut - zoomStartValueLocation;
            vScroll.ViewportSize = height;
            vScroll.Maximum = valuePositionMaxOut - valuePositionMinOut - height;
            isScrollHang = true;
            vScroll.Value = locationY;
            isScrollHang = false;
            lastAreaYMax = valuePositionMaxOut;
            lastAreaYMin = valuePositionMinOut;
            pointPositionMin = locationX;
            valuePositionMax = valuePositionMaxOut - locationY;
        }

        /// <summary>
        /// 按数据重新计算绘图区大小，更新滚动条，得到绘图区左边缘与上边缘的位置
        /// </summary>
        private void RefreshArea(out double pointPositionMin, out double valuePositionMax)
        {
            // The height is reduced by one pixel, the same way as in the zoom paths, so all three
            // place the view consistently.
            double height = chartAnalog.ActualHeight - 1, width = chartAnalog.ActualWidth;
            double valuePositionMaxOut = 0, valuePositionMinOut = 0, pointPositionMaxOut = 0, pointPositionMinOut = 0;
            CaculateAreaSize(analogChannels.Values, divHeight, pointRange, divWidth, height, width,
                out valuePositionMaxOut, out valuePositionMinOut, out pointPositionMaxOut, out pointPositionMinOut);
            // Scroll distance is the area width minus one screen. For example, area 0..2000 with
            // width 800 gives 1200. CaculateAreaSize guarantees the area is at least one screen,
            // so this is never negative.
            double locationXMax = pointPositionMaxOut - pointPositionMinOut - width;
            double locationYMax = valuePositionMaxOut - valuePositionMinOut - height;
            //跟踪最新的数据点
            if (pointTrace || locationX > locationXMax)
            {
                locationX = locationXMax;
            }
            // Value tracking centres the view vertically. Because the area is grown symmetrically
            // around zero when data is small, that keeps zero near the middle.
            if (valueTrace)
            {
                locationY = locationYMax / 2;
            }
            else if (locationY > locationYMax)
            {
                locationY = locationYMax;
            }
            // The scroll bars are rewritten under isScrollHang so that their ValueChanged handlers
            // do not recurse into Refresh.
            isScrollHang = true;
            hScroll.Maximum = locationXMax;
            hScroll.ViewportSize = width;
            hScroll.Value = locationX;
            vScroll.Maximum = locationYMax;
            vScroll.ViewportSize = height;
            vScroll.Value = locationY;
            isScrollHang = false;
            lastAreaYMax = valuePositionMaxOut;
            lastAreaYMin = valuePositionMinOut;
            pointPositionMin = locationX;
            valuePositionMax = valuePositionMaxOut - locationY;
        }

        /// <summary>
        /// 计算绘图区的大小：包含所有数据，且至少为一屏；数据不足一屏时以零点为中心
        /// </summary>
        private void CaculateAreaSize(IEnumerable<ChartChannel> channels, double divHeight, double pointRange, double divWidth, double height, double width,
            out double valuePositionMax, out double valuePositionMin, out double pointPositionMax, out double pointPositionMin)
        {
            // The value extent is found in pixels from whole Range divisions of all visible analog
            // data.
            GetValuePositionRange(channels, divHeight, out valuePositionMax, out valuePositionMin);
            // Together with the next line this makes the area at least one screen high with zero
            // centred when data is small. For example, with no data and height 400, the top
            // becomes 200 and the bottom -200.
            valuePositionMax = Math.Max(valuePositionMax, height / 2);
            valuePositionMin = Math.Min(valuePositionMin, valuePositionMax - height);
            double digitalMax, digitalMin;
            // The width is taken over both analog and digital data, because the two plots share
            // the horizontal scroll. The digital set is always read from the field, whatever
            // channels are passed in.
            GetPointPositionRange(channels, pointRange, divWidth, out pointPositionMax, out pointPositionMin);
            GetPointPositionRange(digitalChannels.Values, pointRange, divWidth, out digitalMax, out digitalMin);
            // The area is at least one screen wide, so RefreshArea's horizontal scroll maximum is
            // never negative.
            pointPositionMax = Math.Max(Math.Max(pointPositionMax, digitalMax), pointPositionMin + width);
        }

        /// <summary>
        /// 清除所有通道的数据
        /// </summary>
        public void Clear()
        {
            // Clears data but keeps channel definitions, legends and tags.
            foreach (var channel in analogChannels.Values)
            {
                channel.Clear();
            }
            foreach (var channel in digitalChannels.Values)
            {
                channel.Clear();
            }
            // History flags are cleared as well. GetValueRange and SelectChannel read
            // historyVisiable[i] by indexer, so SetHistoryVisiable must be called again for each
            // history before new data is refreshed.
            historyVisiable.Clear();
            // Resetting zoom also restores the unzoomed point range and channel ranges, since zoom
            // factors would not match fresh data.
            ClearZoomHistory();
        }

        /// <summary>
        /// 清除缩放历史
        /// </summary>
        public void ClearZoomHistory()
        {
            // A Stack enumerates from top to bottom, so Last() returns the bottom entry, the first
            // zoom pushed, which holds the unzoomed state.
            if (zoomHistory.Count > 0)
            {
                var zoom = zoomHistory.Last();
                SetPointRange(zoom.PointRange);
                locationX = zoom.LocationX;
                // These scroll assignments are not wrapped in isScrollHang, so they go through the
                // normal value-changed handling.
                hScroll.Value = locationX;
                foreach (var channel in analogChannels)
                {
                    channel.Value.Range = zoom.ValueRanges[channel.Key];
                }
                locationY = zoom.LocationY;
                vScroll.Value = locationY;
                SetScaleChannel(scaleChannelIndex);
            }
            // After the restore, both offsets are reset to the start of the area and the area
            // frame to zero; the next Refresh rebuilds it.
            locationX = 0;
            locationY = 0;
            lastAreaYMax = 0;
            lastAreaYMin = 0;
            zoomHistory.Clear();
            // Drops every trace of a zoom gesture in progress, so a pending mouse-up does not
            // apply a rectangle taken from before the clear.
            zoomActive = false;
            zoomMode = false;
            xZoomRate = 0;
            yZoomRate = 0;
            zoomStartPoint = 0d;
            zoomStartValueLocation = 0d;
            zoomStartPosition = new Point();
        }

        /// <summary>
        /// 设置网格每行的高度
        /// </summary>
        /// <param name="height">高度值</param>
        public void SetDivHeight(int height)
        {
            // divHeight is the pixel height of one division, and one Range of a channel's value
            // fills it. The change shows at the next Refresh.
            divHeight = height;
        }

        /// <summary>
        /// 获取网格每行的高度
        /// </summary>
        /// <returns>高度值</returns>
        public double GetDivHeight()
        {
            return divHeight;
        }

        /// <summary>
        /// 设置网格每列的宽度
        /// </summary>
        /// <param name="width">宽度值</param>
        public void SetDivWidht(int width)
        {
            // divWidth is the pixel width of one division holding pointRange data points. The
            // change shows at the next Refresh.
            divWidth = width;
        }

        /// <summary>
        /// 获取网格每列的宽度
        /// </summary>
        /// <returns>宽度值</returns>
        public double GetDivWidth()
        {
            return divWidth;
        }

        /// <summary>
        /// 设置时间轴的点数值区间
        /// </summary>
        /// <param name="range">点数值</param>
        public void SetPointRange(double range)
        {
            // Sets how many data points one division spans: pixel = point / pointRange × divWidth.
            // For example, pointRange 10 and divWidth 36 put point 25 at 90 px.
            pointRange = range;
        }

        /// <summary>
        /// 获取时间轴的点数值区间
        /// </summary>
        /// <returns>点数值</returns>
        public double GetPointRange()
        {
            return pointRange;
        }

        /// <summary>
        /// 设置实际时间与数据点之前的比例
        /// </summary>
        /// <param name="interval">比例值</param>
        public void SetTimeInterval(double interval)
        {
            // Milliseconds per data point, used for X-axis labels, the time values of T1/T2 and
            // the time legend.
            timeInterval = interval;
        }

        /// <summary>
        /// 获取实际时间与数据点之前的比例
        /// </summary>
        /// <returns>比例值</returns>
        public double GetTimeInterval()
        {
            return timeInterval;
        }

        /// <summary>
        /// 设置Y轴坐标刻度所对应的通道
        /// </summary>
        /// <param name="index">通道序号</param>
        public void SetScaleChannel(int index)
        {
            // An unknown index is ignored and the previous scale stays. The copied range, offset,
            // brush, hex flag and factor form a snapshot, so later SetAnalogBrush calls do not
            // reach the axis until this method runs again.
            if (analogChannels.ContainsKey(index))
            {
                scaleChannelIndex = index;
                scaleRange = analogChannels[index].Range;
                scaleOffset = analogChannels[index].Offset;
                scaleBrush = analogChannels[index].Brush;
                scaleIsHex = analogChannels[index].IsHex;
                scaleFactor = analogChannels[index].Factor;
            }
        }

        /// <summary>
        /// 设置数据区域是否绘制垂直参考线
        /// </summary>
        /// <param name="enable">是否绘制参考线，true表示绘制，false表示不绘制</param>
        public void SetPointTrace(bool enable)
        {
            // Refresh reads this flag as "keep the view at the right end of the data" on each
            // Scroll or Clear refresh.
            pointTrace = enable;

        }

        /// <summary>
        /// 设置数据区域是否绘制水平参考线
        /// </summary>
        /// <param name="enable">是否绘制参考线，true表示绘制，false表示不绘制</param>
        public void SetValueTrace(bool enable)
        {
            // Refresh reads this flag as "centre the view vertically" on each Scroll or Clear
            // refresh.
            valueTrace = enable;
        }

        /// <summary>
        /// 设置第一条时间游标的位置
        /// </summary>
        /// <param name="value"></param>
        public void SetT1(double value, bool canRaiseEvent = true)
        {
            // The spacing is taken before t1 changes so a locked pair keeps its old distance. For
            // example, with t1 100 and t2 40, SetT1(150) moves t2 to 90.
            double interval = t1 - t2;
            t1 = value;
            // t1 is an area position; subtracting locationX gives the on-screen x. The cursor is
            // drawn only strictly inside the plot, so it is hidden when it sits exactly on the
            // left edge.
            double tmpValue = t1 - locationX;
            if (tmpValue > 0 && tmpValue < chartAnalog.ActualWidth)
            {
                // Time cursors are mirrored on the digital plot so that both panels show the same
                // vertical line.
                clickAdorner.T1 = tmpValue;
                digitalClickAdorner.T1 = tmpValue;
                clickAdorner.T1Visiable = true;
                digitalClickAdorner.T1Visiable = true;
            }
            else
            {
                clickAdorner.T1Visiable = false;
                digitalClickAdorner.T1Visiable = false;
            }
            // The lock is switched off during the partner call so SetT2 does not call back into
            // SetT1 without end. With the lock on, CursorChanged fires once from the partner and
            // once here.
            if (lockT)
            {
                lockT = false;
                SetT2(t1 - interval, true);
                lockT = true;
            }
            // Passing canRaiseEvent false lets callers move a cursor silently, although the locked
            // partner still raises its event.
            if (canRaiseEvent && CursorChanged != null)
            {
                CursorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 获取第一条时间游标的位置
        /// </summary>
        /// <returns></returns>
        public double GetT1()
        {
            return t1;
        }

        /// <summary>
        /// 设置第二条时间游标的位置
        /// </summary>
        /// <param name="value"></param>
        public void SetT2(double value, bool canRaiseEvent = true)
        {
            // Mirror of SetT1: the old spacing is kept, and with the lock on, t1 follows as t2
            // plus that spacing.
            double interval = t1 - t2;
            t2 = value;
            double tmpValue = t2 - locationX;
            if (tmpValue > 0 && tmpValue < chartAnalog.ActualWidth)
            {
                clickAdorner.T2 = tmpValue;
                digitalClickAdorner.T2 = tmpValue;
                clickAdorner.T2Visiable = true;
                digitalClickAdorner.T2Visiable = true;
            }
            else
            {
                clickAdorner.T2Visiable = false;
                digitalClickAdorner.T2Visiable = false;
            }
            if (lockT)
            {
                lockT = false;
                SetT1(t2 + interval, true);
                lockT = true;
            }
            if (canRaiseEvent && CursorChanged != null)
            {
                CursorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 获取第二条游标所在的时间
        /// </summary>
        /// <returns>时间值</returns>
        public double GetT2()
        {
            return t2;
        }

        /// <summary>
        /// 获取时间游标位置的最大值
        /// </summary>
        public double GetTMax()
        {
            // The right end of the data in area pixels, taken as the longer of the analog and
            // digital data; CursorMove will not place a time cursor beyond it.
            double analogMax, analogMin;
            GetPointPositionRange(analogChannels.Values, pointRange, divWidth, out analogMax, out analogMin);
            double digitalMax, digitalMin;
            GetPointPositionRange(digitalChannels.Values, pointRange, divWidth, out digitalMax, out digitalMin);
            return Math.Max(analogMax, digitalMax);
        }

        /// <summary>
        /// 获取时间游标位置的最小值
        /// </summary>
        /// <returns></returns>
        public double GetTMin()
        {
            // The area always starts at pixel 0, so the time cursors have a fixed lower bound.
            return 0;
        }

        /// <summary>
        /// 设置时间游标T1的颜色
        /// </summary>
        /// <param name="value">颜色值</param>
        public void SetT1Brush(Brush value)
        {
            // Both plots share one colour per time cursor, while the getter reads it back from the
            // analog adorner only.
            clickAdorner.T1Brush = value;
            digitalClickAdorner.T1Brush = value;
        }

        /// <summary>
        /// 获取时间游标T1的颜色
        /// </summary>
        /// <returns>颜色值</returns>
        public Brush GetT1Brush()
        {
            return clickAdorner.T1Brush;
        }

        /// <summary>
        /// 设置时间游标T2的颜色
        /// </summary>
        /// <param name="value">颜色值</param>
        public void SetT2Brush(Brush value)
        {
            clickAdorner.T2Brush = value;
            digitalClickAdorner.T2Brush = value;
        }

        /// <summary>
        /// 获取时间游标T2的颜色
        /// </summary>
        /// <returns>颜色值</returns>
        public Brush GetT2Brush()
        {
            return clickAdorner.T2Brush;
        }

        /// <summary>
        /// 设置时间游标是否可见
        /// </summary>
        /// <param name="value">值为true表示显示时间游标，值为false表示不显示时间游标</param>
        public void SetTimeCursorVisiable(bool value)
        {
            // Hidden time cursors also block Alt-placement in CursorMove and skip the
            // repositioning in OnHScrollValueChanged.
            clickAdorner.TVisiable = value;
            digitalClickAdorner.TVisiable = value;
        }

        /// <summary>
        /// 获取时间游标是否可见
        /// </summary>
        /// <returns>值为true表示显示时间游标，值为false表示不显示时间游标</returns>
        public bool GetTimeCursorVisiable()
        {
            return clickAdorner.TVisiable;
        }

        /// <summary>
        /// 设置第一条幅值游标所存在的幅值
        /// </summary>
        /// <param name="value">幅值</param>
        public void SetV1(double value, bool canRaiseEvent = true)
        {
            // v1 is an area position measured upward, and the screen y is lastAreaYMax - locationY
            // - v1. For example, with top 200, locationY 50 and v1 100, the cursor line is 50 px
            // from the top. Value cursors exist only on the analog plot.
            double interval = v1 - v2;
            v1 = value;
            double tmpValue = lastAreaYMax - locationY - v1;
            if (tmpValue > 0 && tmpValue < chartAnalog.ActualHeight)
            {
                clickAdorner.V1 = tmpValue;
                clickAdorner.V1Visiable = true;
            }
            else
            {
                clickAdorner.V1Visiable = false;
            }
            // Same guard as the time cursors: the lock is cleared during the partner call, which
            // then raises its own CursorChanged.
            if (lockV)
            {
                lockV = false;
                SetV2(v1 - interval, true);
                lockV = true;
            }
            if (canRaiseEvent && CursorChanged != null)
            {
                CursorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 获取第一条幅值游标所存在的幅值
        /// </summary>
        /// <returns>幅值</returns>
        public double GetV1()
        {
            return v1;
        }

        /// <summary>
        /// 设置第二条幅值游标所存在的幅值
        /// </summary>
        /// <param name="value">幅值</param>
        public void SetV2(double value, bool canRaiseEvent = true)
        {
            // Mirror of SetV1, using the spacing captured before v2 changes.
            double interval = v1 - v2;
            v2 = value;
            double tmpValue = lastAreaYMax - locationY - v2;
            if (tmpValue > 0 && tmpValue < chartAnalog.ActualHeight)
            {
                clickAdorner.V2 = tmpValue;
                clickAdorner.V2Visiable = true;
            }
            else
            {
                clickAdorner.V2Visiable = false;
            }
            if (lockV)
            {
                lockV = false;
                SetV1(v2 + interval, true);
                lockV = true;
            }
            if (canRaiseEvent && CursorChanged != null)
            {
                CursorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 获取第二条幅值游标所存在的幅值
        /// </summary>
        /// <returns>幅值</returns>
        public double GetV2()
        {
            return v2;
        }

        /// <summary>
        /// 获取幅值游标的最大值
        /// </summary>
        public double GetVMax()
        {
            // The top of the last computed area; the value cursors use the same frame.
            return lastAreaYMax;
        }

        /// <summary>
        /// 获取幅值游标的最小值
        /// </summary>
        public double GetVMin()
        {
            return lastAreaYMin;
        }

        /// <summary>
        /// 设置幅值游标的1的颜色
        /// </summary>
        /// <param name="value">颜色值</param>
        public void SetV1Brush(Brush value)
        {
            clickAdorner.V1Brush = value;
        }

        /// <summary>
        /// 获取幅值游标的1的颜色
        /// </summary>
        /// <returns>颜色值</returns>
        public Brush GetV1Brush()
        {
            return clickAdorner.V1Brush;
        }

        /// <summary>
        /// 设置幅值游标的2的颜色
        /// </summary>
        /// <param name="value">颜色值</param>
        public void SetV2Brush(Brush value)
        {
            clickAdorner.V2Brush = value;
        }

        /// <summary>
        /// 获取幅值游标的2的颜色
        /// </summary>
        /// <returns>颜色值</returns>
        public Brush GetV2Brush()
        {
            return clickAdorner.V2Brush;
        }

        /// <summary>
        /// 设置幅值游标是否可见
        /// </summary>
        /// <param name="value">值为true表示显示幅值游标，值为false表示不显示时间幅值</param>
        public void SetValueCursorVisiable(bool value)
        {
            // Hidden value cursors also block Ctrl-placement in CursorMove and skip their
            // repositioning in OnVScrollValueChanged.
            clickAdorner.VVisiable = value;
        }

        /// <summary>
        /// 获取幅值游标是否可见
        /// </summary>
        /// <returns>值为true表示可见，值为false表示不可见</returns>
        public bool GetValueCursorVisiable()
        {
            return clickAdorner.VVisiable;
        }

        /// <summary>
        /// 获取第一条时间游标的实际值
        /// 通道数据 * pointRange / divWidth * timeInterval
        /// </summary>
        /// <returns>实际值</returns>
        public double GetT1Value()
        {
            // Converts pixels to points, then to milliseconds. For example, with t1 360, divWidth
            // 36, pointRange 10 and 1 ms, the result is 100.
            return GetT1() / GetDivWidth() * GetPointRange() * GetTimeInterval();
        }

        /// <summary>
        /// 获取第二条时间游标的实际值
        /// 通道数据 * pointRange / divWidth * timeInterval
        /// </summary>
        /// <returns>实际值</returns>
        public double GetT2Value()
        {
            return GetT2() / GetDivWidth() * GetPointRange() * GetTimeInterval();
        }

        /// <summary>
        /// 获取第一条幅值游标幅值的实际值
        /// </summary>
        /// <param name="index">通道</param>
        /// <returns>实际幅值</returns>
        public double GetV1Value(int index)
        {
            if (!analogChannels.ContainsKey(index))
            {
                return 0;
            }
            // Converts area pixels to the channel's stored units, without multiplying by Factor.
            // For example, with v1 46, divHeight 23, Range 5 and Offset 1, the result is 9. An
            // unknown channel gives 0.
            return v1 / divHeight * analogChannels[index].Range - analogChannels[index].Offset;
        }

        /// <summary>
        /// 获取第二条幅值游标幅值的实际值
        /// </summary>
        /// <param name="index">通道</param>
        /// <returns>实际幅值</returns>
        public double GetV2Value(int index)
        {
            if (!analogChannels.ContainsKey(index))
            {
                return 0;
            }
            return v2 / divHeight * analogChannels[index].Range - analogChannels[index].Offset;
        }

        /// <summary>
        /// 设置T1与T2是否联动
        /// </summary>
        /// <param name="value"></param>
        public void LockT(bool value)
        {
            // Locking has no effect until the next cursor set, which takes the spacing from the
            // positions at that moment.
            lockT = value;
        }

        /// <summary>
        /// 设置V1与V2是否联动
        /// </summary>
        /// <param name="value"></param>
        public void LockV(bool value)
        {
            lockV = value;
        }

        /// <summary>
        /// 设置缩放是否有效
        /// </summary>
        /// <param name="enable">缩放是否有效，true表示有效，false表示无效</param>
        public void SetZoomEnable(bool enable)
        {
            // Zooming needs rectAdorner, because Zoom and EndZoom write its Rect. If the adorner
            // layer is missing, the adorner is still created but not shown.
            zoomEnable = enable;
            if (zoomEnable)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(chartAnalog);
                rectAdorner = new RectangleAdorner(chartAnalog);
                if (layer != null)
                {
                    layer.Add(rectAdorner);
                }
            }
            else
            {
                // The adorner is removed and released only when both the layer and the adorner are
                // found.
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(chartAnalog);
                if (layer != null && rectAdorner != null)
                {
                    layer.Remove(rectAdorner);
                    rectAdorner = null;
                }
            }
        }

        /// <summary>
        /// 设置缩放的组合键
        /// </summary>
        /// <param name="key">组合键类型</param>
        public void SetZoomModifier(ModifierKeys key)
        {
            // Compared for exact equality with Keyboard.Modifiers. Until this is called the field
            // holds ModifierKeys.None, so a plain left drag starts a zoom whenever zoom is
            // enabled.
            zoomModifier = key;
        }

        /// <summary>
        /// 获取数据区域的数据量
        /// </summary>
        /// <returns>数据量大小</returns>
        public int GetSize()
        {
            // Sums the size reported by every analog and digital channel.
            int len = 0;
            foreach (var channel in analogChannels.Values)
            {
                len += channel.GetSize();
            }
            foreach (var channel in digitalChannels.Values)
            {
                len += channel.GetSize();
            }
            return len;
        }

        public void SetHistoryVisiable(int historyIndex, bool visiable)
        {
            // The indexer adds or replaces the entry. Every history index held by a channel needs
            // an entry before a refresh, because several readers use the indexer.
            historyVisiable[historyIndex] = visiable;
        }

        public void RemoveHistoryVisiable(int index)
        {
            if (historyVisiable.ContainsKey(index))
            {
                // Shifts the later flags down so the keys stay 0..Count-1. For example, with keys
                // 0, 1 and 2, removing 1 copies flag 2 into key 1 and then drops key 2.
                for (int i = index; i < historyVisiable.Count - 1; ++i)
                {
                    historyVisiable[i] = historyVisiable[i + 1];
                }
                historyVisiable.Remove(historyVisiable.Count - 1);
            }
        }

        #endregion

        #region 模拟通道
        /// <summary>
        /// 获取通道中数据缓冲区的最大数量
        /// </summary>
        /// <param name="channels">通道集合</param>
        /// <returns>数据缓冲区数量</returns>
        private int GetHistoryCount(IEnumerable<ChartChannel> channels)
        {
            // Largest history count over the given channels; it is 0 when there are no channels.
            int historyCount = 0;
            foreach (var item in channels)
            {
                historyCount = Math.Max(item.HistoryCount, historyCount);
            }
            return historyCount;
        }

        /// <summary>
        /// Same maximum, taken across both analog and digital channels.
        /// </summary>
        public int GetHistoryCount()
        {
            int historyCount = 0;
            foreach (var item in analogChannels.Values)
            {
                historyCount = Math.Max(item.HistoryCount, historyCount);
            }
            foreach (var item in digitalChannels.Values)
            {
                historyCount = Math.Max(item.HistoryCount, historyCount);
            }
            return historyCount;
        }
        /// <summary>
        /// 得到模拟通道
        /// </summary>
        /// <returns>模拟通道</returns>
        public ReadOnlyDictionary<int, ChartChannel> GetAnalogChannels()
        {
            // A read-only wrapper over the live dictionary, so it shows later additions and
            // removals. The channel objects themselves can still be changed.
            return new ReadOnlyDictionary<int, ChartChannel>(analogChannels);
        }

        /// <summary>
        /// Returns null for an unknown index, whereas the data getters below throw.
        /// </summary>
        public ChartChannel GetAnalogChannel(int channleIndex)
        {
            if (analogChannels.ContainsKey(channleIndex))
            {
                return analogChannels[channleIndex];
            }
            return null;
        }

        /// <summary>
        /// 获取模拟通道的数据
        /// </summary>
        /// <param name="channelIndex">模拟通道序号</param>
        /// <returns>模拟通道的数据</returns>
        public List<int> GetAnalogData(int channelIndex, int historyIndex)
        {
            // Throws ArgumentOutOfRangeException for an unknown channel instead of returning an
            // empty list.
            if (!analogChannels.ContainsKey(channelIndex))
            {
                throw new ArgumentOutOfRangeException("channelIndex");
            }
            return analogChannels[channelIndex].GetHistory(historyIndex);
        }

        public double GetAnalogRange(int channelIndex)
        {
            if (!analogChannels.ContainsKey(channelIndex))
            {
                throw new ArgumentOutOfRangeException("channelIndex");
            }
            // Multiplies by Factor to turn the stored range back into the caller's units.
            return analogChannels[channelIndex].Range * analogChannels[channelIndex].Factor;
        }

        public double GetAnalogOffset(int channelIndex)
        {
            if (!analogChannels.ContainsKey(channelIndex))
            {
                throw new ArgumentOutOfRangeException("channelIndex");
            }
            // Multiplies by Factor to turn the stored offset back into the caller's units.
            return analogChannels[channelIndex].Offset * analogChannels[channelIndex].Factor;
        }
        #endregion

        #region 数字通道
        /// <summary>
        /// 获取数字通道的数据
        /// </summary>
        /// <returns>数字通道的数据</returns>
        public List<int> GetDigitalData(int channelIndex, int historyIndex)
        {
            if (!digitalChannels.ContainsKey(channelIndex))
            {
                throw new ArgumentOutOfRangeException("channelIndex");
            }
            return digitalChannels[channelIndex].GetHistory(historyIndex);
        }
        #endregion

        public void SetEnableRefresh(bool enable)
        {
            // While false, every Refresh call returns at once; nothing catches up automatically
            // when it is set back to true.
            enableRefresh = enable;
        }
        /// <summary>
        /// 调整点数的范围，使所有数据能够匹配绘图区大小
        /// </summary>
        public void FitX()
        {
            // Analog data is used when any analog channel has history, otherwise digital data.
            IEnumerable<ChartChannel> channels = GetHistoryCount(analogChannels.Values) > 0 ? analogChannels.Values : digitalChannels.Values;
            double positionMax = 0, positionMin = 0;
            GetPointPositionRange(channels, GetPointRange(), GetDivWidth(), out positionMax, out positionMin);
            // With no data both ends are 0, so the current point range is kept.
            if (positionMax <= positionMin)
            {
                return;
            }
            // Scales the point range so the data fits one screen. For example, 500 points at
            // pointRange 10 and divWidth 36 are 1800 px; on a 900 px plot, rate 2 gives pointRange
            // 20. No refresh is made here.
            double rate = (positionMax - positionMin) / chartAnalog.ActualWidth;
            pointRange = Math.Ceiling(pointRange * rate);
        }

        /// <summary>
        /// 设置鼠标光标处是否显示数据信息
        /// </summary>
        /// <param name="visiable">值为true表示显示信息，值为false表示不显示信息</param>
        public void SetLegendVisiable(bool visiable)
        {
            // MoveLegend reads this flag before using the trace adorners, so they must exist
            // whenever it is true.
            legendVisiable = visiable;
            if (visiable)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(chartAnalog);
                traceAdorner = new MouseTraceCursorAdorner(chartAnalog);
                // If the resource is missing, the as-cast passes null.
                traceAdorner.SetDataTemplate(TryFindResource("LegendTemplate") as DataTemplate);
                // The adorner gets a snapshot collection of the current legends. AddLegend and
                // RemoveLegend replace it when legends are added or removed, and changes to
                // existing LegendItem objects show through.
                traceAdorner.SetItemsSource(new ObservableCollection<LegendItem>(legends.Values));
                if (layer != null)
                {
                    layer.Add(traceAdorner);
                }

                layer = AdornerLayer.GetAdornerLayer(chartDigital);
                digitalTraceAdorner = new MouseTraceCursorAdorner(chartDigital);
                // The digital trace adorner shows only the pointer position, without the legend
                // list.
                digitalTraceAdorner.SetItemVisialble(false);
                if (layer != null)
                {
                    layer.Add(digitalTraceAdorner);
                }
            }
            else
            {
                // The analog adorner is removed only when both the layer and the adorner are
                // found.
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(chartAnalog);
                if (layer != null && traceAdorner != null)
                {
                    layer.Remove(traceAdorner);
                    traceAdorner = null;
                }
                layer = AdornerLayer.GetAdornerLayer(chartDigital);
                if (layer != null && digitalTraceAdorner != null)
                {
                    layer.Remove(digitalTraceAdorner);
                }
            }
        }

        /// <summary>
        /// 获取鼠标光标处是否显示数据信息
        /// </summary>
        /// <returns>值为true表示显示信息，值为false表示不显示信息</returns>
        public bool GetLegendVisiable()
        {
            return legendVisiable;
        }

        /// <summary>
        /// 添加一条数据信息
        /// </summary>
        /// <param name="index">数据信息的序号</param>
        /// <param name="axis">数据信息的轴信息</param>
        /// <param name="name">数据信息的名称</param>
        /// <param name="visiable">是否可见</param>
        /// <param name="isAnalog">是否是模拟通道信息</param>
        public void AddLegend(int index, string axis, string name, bool visiable, bool isAnalog = true, bool isHex = false)
        {
            // The update branch keeps the same LegendItem object, so the adorner list needs no new
            // source. The brush is copied from analogChannels[index], so the channel must be added
            // first.
            if (isAnalog)
            {
                if (legends.ContainsKey(index))
                {
                    legends[index].Axis = axis;
                    legends[index].Name = name;
                    legends[index].Brush = analogChannels[index].Brush;
                    legends[index].IsHex = isHex;
                    legends[index].Visibility = visiable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // The time row uses key int.MinValue, so in the sorted legends it always comes
                    // first. It is created together with the first channel legend.
                    if (!legends.ContainsKey(TimeLegendIndex))
                    {
                        legends.Add(TimeLegendIndex, new LegendItem(TimeLegendIndex, "", MotionStudio.Resource.StringResource.TimeText + "[ms]"));
                    }
                    LegendItem item = new LegendItem(index, axis, name);
                    item.IsHex = isHex;
                    item.Visibility = visiable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    legends.Add(index, item);
                    // Skipped when the legend display is off; SetLegendVisiable builds the list
                    // from legends when it is turned on.
                    traceAdorner?.SetItemsSource(new ObservableCollection<LegendItem>(legends.Values));
                }
            }
            else
            {
                // Digital legends use the channel index plus DigitalChannlIndex and take their
                // brush from digitalChannels, which must already hold the channel.
                int key = index + DigitalChannlIndex;
                if (legends.ContainsKey(key))
                {
                    legends[key].Axis = axis;
                    legends[key].Name = name;
                    legends[key].Brush = digitalChannels[index].Brush;
                    legends[key].IsHex = isHex;
                    legends[key].Visibility = visiable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
                else
                {
                    if (!legends.ContainsKey(TimeLegendIndex))
                    {
                        legends.Add(TimeLegendIndex, new LegendItem(TimeLegendIndex, "", "时间[ms]"));
                    }
                    LegendItem item = new LegendItem(key, axis, name);
                    item.IsHex = isHex;
                    item.Visibility = visiable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    legends.Add(key, item);
                    traceAdorner?.SetItemsSource(new ObservableCollection<LegendItem>(legends.Values));
                }
            }
        }

        /// <summary>
        /// 设置数据信息的显示格式
        /// </summary>
        /// <param name="index">数据信息的序号</param>
        /// <param name="isAnalog">是否是模拟通道信息</param>
        /// <param name="isHex">数据信息是否为16进制</param>
        public void SetLegendHex(int index, bool isAnalog = true, bool isHex = false)
        {
            // Only the display format changes; MoveLegend reads IsHex on the next mouse move.
            if (isAnalog)
            {
                if (legends.ContainsKey(index))
                {
                    legends[index].IsHex = isHex;
                }
            }
            else
            {
                int key = index + DigitalChannlIndex;
                if (legends.ContainsKey(key))
                {
                    legends[key].IsHex = isHex;
                }
            }
        }

        /// <summary>
        /// 移除一条数据信息
        /// </summary>
        /// <param name="index">数据信息的序号</param>
        /// <param name="isAnalog">是否是模拟通道信息</param>
        public void RemoveLegend(int index, bool isAnalog = true)
        {
            // The key is offset the same way AddLegend offsets digital legends.
            if (!isAnalog)
            {
                index += DigitalChannlIndex;
            }
            if (legends.ContainsKey(index))
            {
                legends.Remove(index);
                // The adorner gets a new snapshot without the removed row.
                traceAdorner?.SetItemsSource(new ObservableCollection<LegendItem>(legends.Values));
            }
        }

        /// <summary>
        /// 清除模拟通道
        /// 不包含数据缓冲区
        /// </summary>
        public void ClearAnalogChannel()
        {
            // Legends, history flags and the Y-axis scale snapshot are left as they are.
            analogChannels.Clear();
        }

        /// <summary>
        /// 清除数字通道
        /// 不包含数据缓冲区
        /// </summary>
        public void ClearDigitalChannel()
        {
            // Tags are cleared too, because Refresh looks up each tag's channel in
            // digitalChannels.
            digitalChannels.Clear();
            tags.Clear();
        }

        /// <summary>
        /// 清除所有图例
        /// </summary>
        public void ClearLegends()
        {
            // The time row goes as well; it is recreated by the next AddLegend.
            legends.Clear();
        }

        public void SetSelectedChannelIndex(int index)
        {
            // Stores the index and raises SelectionChanged on every call.
            selectedChannelIndex = index;
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        public int GetSelectedChannelIndex()
        {
            return selectedChannelIndex;
        }

        public void SetDigitalChartVisiable(bool visiable)
        {
            // Row 1 of chartHost holds the digital panel: it is set to 120 px when shown and 0
            // when hidden.
            digitalChartVisiable = visiable;
            if (visiable)
            {
                chartHost.RowDefinitions[1].Height = new GridLength(120);
                // Forces layout so that the analog plot's ActualWidth/ActualHeight, used by
                // Refresh, already reflect the new row height.
                chartHost.UpdateLayout();
            }
            else
            {
                chartHost.RowDefinitions[1].Height = new GridLength(0);
                chartHost.UpdateLayout();
            }
            // Redraws without the trace flags, so the view keeps its position and is only clamped
            // to the resized plot.
            Refresh(ChartRefreshOperation.Refresh);

        }

        public void SetPointAxisUnit(string unit)
        {
            // Sets only the unit label; the X-axis numbers are still pointRange × timeInterval per
            // division.
            chartXUnit.Text = unit;
        }

        #endregion

        #region 内部实现

        #region 数据成员

        /// <summary>
        /// Y坐标轴刻度对应的通道的序号
        /// </summary>
        private int scaleChannelIndex = 0;
        /// <summary>
        /// Y坐标轴刻度对应的通道的偏移量
        /// </summary>
        private double scaleOffset = 0;
        /// <summary>
        /// Y坐标轴刻度对应的通道的数据格式是否为16进制
        /// </summary>
        private bool scaleIsHex = false;
        /// <summary>
        /// Y坐标轴刻度的最大值
        /// </summary>
        private double lastAreaYMax = 0;
        /// <summary>
        /// Y坐标轴刻度的最小值
        /// </summary>
        private double lastAreaYMin = 0;
        /// <summary>
        /// 存储有关于模拟通道的数据
        /// </summary>
        private readonly Dictionary<int, ChartChannel> analogChannels = new Dictionary<int, ChartChannel>();
        /// <summary>
        /// 存储有关于数字通道的数据
        /// </summary>
        private readonly Dictionary<int, ChartChannel> digitalChannels = new Dictionary<int, ChartChannel>();
        /// <summary>
        /// 绘图区刻度高度
        /// </summary>
        private double divHeight = 23;
        /// <summary>
        /// 绘图区刻度宽度
        /// </summary>
        private double divWidth = 36;
        /// <summary>
        /// 点数标尺（PointRange）点数范围
        /// </summary>
        private double pointRange = 10;
        /// <summary>
        /// 每个数据点采集的时间，单位为ms
        /// </summary>
        private double timeInterval = 1;
        /// <summary>
        /// 是否可以自动刷新
        /// </summary>
        private bool enableRefresh = true;
        /// <summary>
        /// 刻度范围
        /// </summary>
        private double scaleRange = 10;
        /// <summary>
        /// 刻度画笔
        /// </summary>
        private Brush scaleBrush = Brushes.Black;
        /// <summary>
        /// 是否暂停处理滚动条的值改变事件
        /// </summary>
        private bool isScrollHang = false;
        /// <summary>
        /// 是否启用鼠标跟踪显示坐标
        /// </summary>
        private bool pointTrace = false;
        /// <summary>
        /// When true, Scroll and Clear refreshes centre the vertical scroll position.
        /// </summary>
        private bool valueTrace = false;
        /// <summary>
        /// Factor of the scale channel, copied by SetScaleChannel. The Y axis multiplies the stored
        /// range and offset by it to show caller units.
        /// </summary>
        private double scaleFactor = 1;
        /// <summary>
        /// 是否启用鼠标跟踪数据信息
        /// </summary>
        private bool legendVisiable = false;
        /// <summary>
        /// Sorted so the trace adorner lists the time row first, then analog legends by index, then
        /// digital legends at index + DigitalChannlIndex.
        /// </summary>
        private SortedDictionary<int, LegendItem> legends = new SortedDictionary<int, LegendItem>();
        /// <summary>
        /// The smallest int value, so it never equals a channel index and sorts before every other
        /// legend.
        /// </summary>
        private const int TimeLegendIndex = int.MinValue;
        /// <summary>
        /// Offset added to digital channel indices to form their legend keys.
        /// </summary>
        private const int DigitalChannlIndex = 1000;

        /// <summary>
        /// 是否开始缩放
        /// </summary>
        private bool zoomStart = false;
        /// <summary>
        /// 是否启用放大功能
        /// </summary>
        private bool zoomEnable = false;
        /// <summary>
        /// 是否处于缩放状态
        /// </summary>
        private bool zoomActive = false;
        /// <summary>
        /// 缩放模式（放大或者缩小）
        /// </summary>
        private bool zoomMode = false;
        /// <summary>
        /// 记录横坐标放大或者缩小的比例
        /// </summary>
        private double xZoomRate = 0;
        /// <summary>
        /// 记录纵坐标放大或者缩该的比例
        /// </summary>
        private double yZoomRate = 0;
        /// <summary>
        /// 记录放大区域的横坐标的开始值
        /// </summary>
        private double zoomStartPoint = 0;
        /// <summary>
        /// 记录放大区域的纵坐标的开始值
        /// </summary>
        private double zoomStartValueLocation = 0;
        /// <summary>
        /// 记录缩放区域的起点
        /// </summary>
        private Point zoomStartPosition;
        /// <summary>
        /// 缩放的组合键
        /// </summary>
        private ModifierKeys zoomModifier;
        /// <summary>
        /// 横坐标的位移量
        /// </summary>
        private double locationX = 0;
        /// <summary>
        /// 纵坐标的位移量
        /// </summary>
        private double locationY = 0;
        /// <summary>
        /// 时间游标T1
        /// </summary>
        private double t1 = 0;
        /// <summary>
        /// 时间游标T2
        /// </summary>
        private double t2 = 0;
        /// <summary>
        /// 幅值游标V1
        /// </summary>
        private double v1 = 0;
        /// <summary>
        /// 幅值游标V2
        /// </summary>
        private double v2 = 0;
        /// <summary>
        /// 是否锁定T1与T2的位移量
        /// </summary>
        private bool lockT = false;
        /// <summary>
        /// 是否锁定V1与V2的幅值量
        /// </summary>
        private bool lockV = false;

        /// <summary>
        /// 鼠标跟踪器
        /// </summary>
        private MouseTraceCursorAdorner traceAdorner = null;
        /// <summary>
        /// 游标跟踪器
        /// </summary>
        private MouseClickCursorAdorner clickAdorner = null;
        /// <summary>
        /// 缩放区域跟踪器
        /// </summary>
        private RectangleAdorner rectAdorner = null;

        /// <summary>
        /// 拖动开始时鼠标的横坐标
        /// </summary>
        private double dragBeginPosition = 0;
        /// <summary>
        /// 拖动开始时横向滚动条的值
        /// </summary>
        private double dragBeginLocationX = 0;
        /// <summary>
        /// 是否处于拖动状态
        /// </summary>
        private bool dragActive = false;
        /// <summary>
        /// 是否允许拖动
        /// </summary>
        private bool enableDrag = true;

        #endregion

        #region 数字通道缩放、游标、信息框所用变量

        /// <summary>
        /// 鼠标跟踪器
        /// </summary>
        private MouseTraceCursorAdorner digitalTraceAdorner = null;
        /// <summary>
        /// 游标跟踪器
        /// </summary>
        private MouseClickCursorAdorner digitalClickAdorner = null;

        #endregion
        /// <summary>
        /// 缩放操作栈
        /// </summary>
        private readonly Stack<ZoomProperty> zoomHistory = new Stack<ZoomProperty>();

        /// <summary>
        /// Maps a history index to whether it is drawn and measured. MoveLegend shows the first
        /// entry found with true.
        /// </summary>
        private Dictionary<int, bool> historyVisiable = new Dictionary<int, bool>();

        /// <summary>
        /// One TagItem per digital channel, bound to tagList in OnLoaded and positioned by Refresh.
        /// </summary>
        private ObservableCollection<TagItem> tags = new ObservableCollection<TagItem>();

        /// <summary>
        /// Group index to group name, kept by the group methods.
        /// </summary>
        private Dictionary<int, string> channelGroups = new Dictionary<int, string>();

        /// <summary>
        /// Last value passed to SetSelectedChannelIndex, directly or through a curve hit in
        /// SelectChannel.
        /// </summary>
        private int selectedChannelIndex = 0;
        /// <summary>
        /// Controls whether Refresh draws the digital plot and whether digital legends can be
        /// visible.
        /// </summary>
        private bool digitalChartVisiable = true;

        #region 框架事件处理函数

        private void OnChartMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is taken on every press inside the control.
            Focus();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Both click adorners are created here, so cursor setters and the scroll handlers,
            // which use clickAdorner, must not run before Loaded.
            clickAdorner = new MouseClickCursorAdorner(chartAnalog);
            System.Windows.Documents.AdornerLayer.GetAdornerLayer(chartAnalog).Add(clickAdorner);
            digitalClickAdorner = new MouseClickCursorAdorner(chartDigital);
            System.Windows.Documents.AdornerLayer.GetAdornerLayer(chartDigital).Add(digitalClickAdorner);
            // Binding happens after load, and later Add/Remove on the ObservableCollection reach
            // the list.
            tagList.ItemsSource = tags;
        }

        private void OnZoomChanged(object sender, ZoomChangedEventArgs e)
        {
            // Area pixels scale by 1/RateX when zooming in. For example, selecting half the width
            // gives RateX 0.5, and t1 200 becomes 400. Zooming out multiplies by RateX to undo it.
            double tRate = e.Direction == Direction.In ? 1 / e.ZoomProperty.RateX : e.ZoomProperty.RateX;

            SetT1(GetT1() * tRate);
            SetT2(GetT2() * tRate);
            double vRate = e.Direction == Direction.In ? 1 / e.ZoomProperty.RateY : e.ZoomProperty.RateY;
            // Value cursors are rescaled the same way with RateY. Each setter raises
            // CursorChanged, so one zoom raises it at least four times.
            SetV1(GetV1() * vRate);
            SetV2(GetV2() * vRate);
        }
        #endregion

        #region 绘图事件处理函数

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A resize changes the screen size, so the view is re-clamped without tracking, and
            // listeners are told because cursor screen positions may have moved.
            Refresh(ChartRefreshOperation.Refresh);
            if (CursorChanged != null)
            {
                CursorChanged(this, EventArgs.Empty);
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left press first tries to pick a curve and redraws the analog plot with the
            // highlight, using -1 when nothing was hit. Then zoom is checked first, then cursors,
            // then dragging.
            var position = e.GetPosition(chartAnalog);
            if (e.ChangedButton == MouseButton.Left)
            {
                int index = SelectChannel(position);
                chartAnalog.SetHighlightChannel(index);
                chartAnalog.Refresh(analogChannels.Values, historyVisiable);
            }
            // With zoom enabled and the zoom modifier held, zooming takes over the left button
            // even when that modifier is Ctrl or Alt, which would otherwise place a cursor.
            if (IsZoom(e.ChangedButton, Keyboard.Modifiers))
            {
                BeginZoom(e.ChangedButton, position);
            }
            else if (IsCursor(e.ChangedButton, Keyboard.Modifiers))
            {
                CursorMove(e.ChangedButton, position);
            }
            else if (IsDrag(e.ChangedButton, Keyboard.Modifiers))
            {
                BeginDrag(position);
            }
        }

        private void BeginDrag(Point point)
        {
            // The start x and scroll value are the reference that DragScope measures every later
            // mouse move against.
            dragBeginPosition = point.X;
            dragBeginLocationX = hScroll.Value;
            dragActive = true;
        }

        private int SelectChannel(Point point)
        {
            // Converts the mouse x to a fractional data point, interpolates each visible curve
            // there, and returns the first channel whose curve lies within 5 px vertically.
            double xValue = GetX(point.X);
            foreach (var channel in analogChannels.Values)
            {
                if (!channel.Visiable) continue;
                for (int i = 0; i < channel.HistoryCount; ++i)
                {
                    // Read by indexer, so a missing history flag throws here.
                    if (!historyVisiable[i]) continue;
                    var data = channel.GetHistory(i);
                    double yValue = 0;
                    // The curve must have a sample after xValue for interpolation, so histories
                    // that end at or before that point are skipped.
                    if (data.Count - 1 <= xValue)
                    {
                        continue;
                    }
                    // For example, xValue 12.4 gives begin 12 and end 13; with data 10 and 20 the
                    // value is 10 + 10 × 0.4 = 14. For a whole xValue, begin equals end and the
                    // sample is used as it is.
                    int begin = (int)Math.Floor(xValue);
                    int end = (int)Math.Ceiling(xValue);
                    if (begin == end)
                    {
                        yValue = data[begin];
                    }
                    else
                    {
                        int y1 = data[begin];
                        yValue = ((data[end] - y1) / (end - begin)) * (xValue - begin) + y1;
                    }
                    // The comparison is made in screen pixels, so the hit tolerance is the same at
                    // any zoom level.
                    if (Math.Abs(point.Y - GetYCoordinate(channel.Index, yValue)) < 5)
                    {
                        // The first hit wins, in dictionary and history order, and also raises
                        // SelectionChanged.
                        SetSelectedChannelIndex(channel.Index);
                        return channel.Index;
                    }
                }
            }
            return -1;
        }

        private double GetX(double coordinate)
        {
            // Screen x to data point. For example, with mouse 54, locationX 306, divWidth 36 and
            // pointRange 10, the result is point 100.
            return ((coordinate + locationX) / divWidth * pointRange);
        }

        private double GetXCoordinate(int x)
        {
            return x / pointRange * divWidth / locationX;
        }

        private double GetY(int index, double coordinate)
        {
            if (!analogChannels.ContainsKey(index))
            {
                return 0;
            }
            // Screen y to channel value, the inverse of GetYCoordinate. For example, with top 200,
            // locationY 0, y 154, Range 5, divHeight 23 and Offset 0, the value is 10.
            return (lastAreaYMax - locationY - coordinate) * analogChannels[index].Range / GetDivHeight() - analogChannels[index].Offset;
        }

        private double GetYFactor(int index)
        {
            if (!analogChannels.ContainsKey(index))
            {
                return 1;
            }

            // Gives 10 raised to the channel's Scale, so Scale 2 gives 100; an unknown channel
            // gives 1.
            return Math.Pow(10, analogChannels[index].Scale);
        }

        private double GetYCoordinate(int index, double y)
        {
            if (!analogChannels.ContainsKey(index))
            {
                return 0;
            }
            // Channel value to screen y. For example, value 10 with Range 5, Offset 0 and
            // divHeight 23 lies 46 px above zero, which is y 154 for top 200 and locationY 0.
            return lastAreaYMax - (y + analogChannels[index].Offset) / analogChannels[index].Range * GetDivHeight() - locationY;
        }

        private void OnDigitalMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The digital plot only places cursors; it has no curve selection, zoom or drag.
            var position = e.GetPosition(chartDigital);
            if (IsCursor(e.ChangedButton, Keyboard.Modifiers))
            {
                CursorMove(e.ChangedButton, position);
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Applies a pending zoom rectangle if the left button was released, and always ends
            // any drag.
            EndZoom(e.ChangedButton);
            dragBeginPosition = 0;
            dragBeginLocationX = 0;
            dragActive = false;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the plot during a zoom drag applies the rectangle as if the left button were
            // released.
            EndZoom(MouseButton.Left);
            // The digital trace adorner is hidden only inside this check, so it stays as it is
            // when there is no analog trace adorner.
            if (traceAdorner != null)
            {
                traceAdorner.Visibility = System.Windows.Visibility.Hidden;
                if (digitalTraceAdorner != null)
                {
                    digitalTraceAdorner.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            return;
        }

        private void OnDigitalMouseLeave(object sender, MouseEventArgs e)
        {
            if (traceAdorner != null)
            {
                traceAdorner.Visibility = System.Windows.Visibility.Hidden;
                if (digitalTraceAdorner != null)
                {
                    digitalTraceAdorner.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Requires the exact zoom modifier; each double-click pops a single zoom level.
            if (zoomModifier == Keyboard.Modifiers)
            {
                ZoomOut();
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Left drag either grows the zoom rectangle started by BeginZoom or moves T1/V1.
                // Right drag pans with no modifiers, or moves T2/V2 with one.
                Point position = e.GetPosition(chartAnalog);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (zoomStart)
                    {
                        MoveZoom(position);
                    }
                    else
                    {
                        // CursorMove checks Ctrl and Alt itself, so a plain left drag without a
                        // zoom does nothing here.
                        CursorMove(MouseButton.Left, position);
                    }

                }
                else if (e.RightButton == MouseButtonState.Pressed)
                {
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        DragScope(position);
                    }
                    else
                    {
                        CursorMove(MouseButton.Right, position);
                    }
                }
                // The legend follows the pointer on every move, whether or not a button is
                // pressed.
                MoveLegend(position);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Index errors from data lookups during a move are caught and shown in a message
                // box instead of leaving the handler.
                MessageBox.Show(ex.StackTrace.ToString());
            }
        }

        private void OnDigitalMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Only cursor placement is handled here. While an analog zoom gesture is running,
                // moves over the digital plot are ignored.
                Point position = e.GetPosition(chartDigital);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (!zoomStart)
                    {
                        CursorMove(MouseButton.Left, position);
                    }
                }
                else if (e.RightButton == MouseButtonState.Pressed)
                {
                    if (!zoomStart)
                    {
                        CursorMove(MouseButton.Right, position);
                    }
                }
                MoveLegend(position);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                MessageBox.Show(ex.StackTrace.ToString());
            }
        }

        private void MoveLegend(Point point)
        {
            // The trace adorners exist only while legend display is on, so everything below
            // depends on this check.
            if (legendVisiable == false) return;
            double analogMax, analogMin;
            GetPointPositionRange(analogChannels.Values, pointRange, divWidth, out analogMax, out analogMin);
            double digitalMax, digitalMin;
            GetPointPositionRange(digitalChannels.Values, pointRange, divWidth, out digitalMax, out digitalMin);
            double maxPos = Math.Max(analogMax, digitalMax);
            Trace.WriteLine("1754");
            // Stops beyond the right end of the longest analog or digital data, leaving the last
            // values shown.
            if (point.X + locationX > maxPos)
            {
                return;
            }
            double yValue = 0;
            // Rounds to the nearest sample. For example, x 50, locationX 0, divWidth 36 and
            // pointRange 10 give 13.9, which rounds to 14.
            int pointIndex = (int)Math.Round((point.X + locationX) / divWidth * pointRange);
            if (pointIndex < 0)
            {
                return;
            }
            if (traceAdorner.Visibility != Visibility.Visible)
            {
                traceAdorner.Visibility = Visibility.Visible;
            }
            traceAdorner.CurrentPosition = point;
            // The digital trace is set to the same screen point, so both panels show the pointer
            // at the same x.
            digitalTraceAdorner.Visibility = Visibility.Visible;
            digitalTraceAdorner.CurrentPosition = point;

            // The first history flagged visible is shown, in enumeration order; with none visible,
            // history 0 is used.
            int historyIndex = 0;
            foreach (KeyValuePair<int, bool> item in historyVisiable)
            {
                if (item.Value == true)
                {
                    historyIndex = item.Key;
                    break;
                }
            }
            Trace.WriteLine("1777");
            if (legends.ContainsKey(TimeLegendIndex))
            {
                // Time is the point index times the interval, shown with four decimals.
                legends[TimeLegendIndex].Value = pointIndex * timeInterval;
                legends[TimeLegendIndex].ValueString = legends[TimeLegendIndex].Value.ToString("F4");
            }

            Trace.WriteLine("1785");
            foreach (ChartChannel item in analogChannels.Values)
            {
                if (legends.ContainsKey(item.Index))
                {
                    LegendItem legend = legends[item.Index];
                    List<int> data = item.GetHistory(historyIndex);
                    Trace.WriteLine("1793");
                    // A channel whose data ends before this point shows 0 instead of a stale
                    // value.
                    if (data.Count > pointIndex)
                    {
                        legend.Brush = item.Brush;
                        if (legend.IsHex)
                        {
                            Trace.WriteLine("1799");
                            legend.Value = data[pointIndex];
                            // The raw int is shown as hex, so a negative value prints its two's
                            // complement; for example, -1 shows as 0xFFFFFFFF.
                            legend.ValueString = string.Format("0x{0:X}", data[pointIndex]);
                        }
                        else
                        {
                            Trace.WriteLine($"1805:{data.Count}:{pointIndex}");
                            // Divides by 10 raised to Scale and shows Scale decimals. For example,
                            // 1234 with Scale 2 gives 12.34.
                            legend.Value = (data[pointIndex] / Math.Pow(10, item.Scale));
                            Trace.WriteLine("1807");
                            string stringFormat = string.Format("F{0}", item.Scale);
                            legend.ValueString = legend.Value.ToString(stringFormat);
                        }
                    }
                    else
                    {
                        legend.Brush = item.Brush;
                        legend.Value = 0;
                        legend.ValueString = "0";
                    }
                }
            }
            Trace.WriteLine("1821");
            foreach (ChartChannel item in digitalChannels.Values)
            {
                // Digital legends are looked up under the offset key and show the raw integer
                // sample.
                if (legends.ContainsKey(item.Index + DigitalChannlIndex))
                {
                    LegendItem legend = legends[item.Index + DigitalChannlIndex];
                    List<int> data = item.GetHistory(historyIndex);
                    if (data.Count > pointIndex)
                    {
                        legend.Brush = item.Brush;
                        legend.Value = data[pointIndex];
                        legend.ValueString = data[pointIndex].ToString();
                    }
                    else
                    {
                        legend.Brush = item.Brush;
                        legend.Value = 0;
                        legend.ValueString = "0";
                    }
                }
            }
            Trace.WriteLine("1844");
        }

        public bool IsCursor(MouseButton button, ModifierKeys mod)
        {
            // Cursor gestures are the left or right button with exactly Ctrl or exactly Alt held.
            return (button == MouseButton.Left || button == MouseButton.Right) && (mod == ModifierKeys.Control || mod == ModifierKeys.Alt);
        }

        private void CursorMove(MouseButton button, Point position)
        {
            // The keys are read again from the keyboard: Ctrl moves a value cursor and Alt moves a
            // time cursor. The left button drives V1/T1 and the right button drives V2/T2.
            if (button == MouseButton.Left)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                {
                    // Value cursors do not move while they are hidden.
                    if (!clickAdorner.VVisiable) return;
                    // Turns the screen y into an area position measured upward from the area top,
                    // the inverse of the mapping in SetV1.
                    SetV1(lastAreaYMax - locationY - position.Y);
                    return;
                }
                else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) ||
                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt))
                {
                    if (!clickAdorner.TVisiable) return;

                    double analogMax, analogMin;
                    GetPointPositionRange(analogChannels.Values, pointRange, divWidth, out analogMax, out analogMin);
                    double digitalMax, digitalMin;
                    GetPointPositionRange(digitalChannels.Values, pointRange, divWidth, out digitalMax, out digitalMin);
                    double maxPos = Math.Max(analogMax, digitalMax);
                    // A time cursor is not placed past the last sample of any channel.
                    if (position.X + locationX > maxPos)
                    {
                        return;
                    }
                    // Screen x plus the horizontal offset gives the area position stored in t1.
                    SetT1(position.X + locationX);
                    return;
                }
            }
            if (button == MouseButton.Right)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                {
                    if (!clickAdorner.VVisiable) return;

                    SetV2(lastAreaYMax - locationY - position.Y);
                }
                else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) ||
                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt))
                {
                    if (!clickAdorner.TVisiable) return;

                    double analogMax, analogMin;
                    GetPointPositionRange(analogChannels.Values, pointRange, divWidth, out analogMax, out analogMin);
                    double digitalMax, digitalMin;
                    GetPointPositionRange(digitalChannels.Values, pointRange, divWidth, out digitalMax, out digitalMin);
                    double maxPos = Math.Max(analogMax, digitalMax);
                    if (position.X + locationX > maxPos)
                    {
                        return;
                    }
                    SetT2(position.X + locationX);
                }
            }
        }

        public bool IsDrag(MouseButton button, ModifierKeys mod)
        {
            // Panning uses only the right button with no modifier, and only while enableDrag is
            // set.
            return enableDrag && button == MouseButton.Right && mod == ModifierKeys.None;
        }

        private void DragScope(Point position)
        {
            // Dragging right reveals earlier data. For example, starting at x 400 with scroll
            // 1000, moving to 450 gives 950, clamped to the scroll bar's range.
            double delta = position.X - dragBeginPosition;
            double newValue = dragBeginLocationX - delta;
            if (newValue > hScroll.Maximum)
            {
                newValue = hScroll.Maximum;
            }
            else if (newValue < hScroll.Minimum)
            {
                newValue = hScroll.Minimum;
            }
            // The new value goes through OnHScrollValueChanged, which moves the time cursors and
            // refreshes.
            hScroll.Value = newValue;
        }

        public bool IsZoom(MouseButton button, ModifierKeys mod)
        {
            // Compares the live Keyboard.Modifiers, not the mod argument.
            return zoomEnable && button == MouseButton.Left && Keyboard.Modifiers == zoomModifier;
        }

        private bool BeginZoom(MouseButton button, Point position)
        {
            if (zoomEnable && button == MouseButton.Left && Keyboard.Modifiers == zoomModifier)
            {
                // Only the start point is recorded; zoomActive is set later, when the mouse
                // actually moves.
                zoomStartPosition = position;
                zoomStart = true;
                return true;
            }
            return false;
        }

        private void MoveZoom(Point position)
        {
            if (zoomEnable && zoomStart && Keyboard.Modifiers == zoomModifier)
            {
                // From the first move on, zoomActive also makes both scroll handlers ignore value
                // changes until the zoom ends.
                Zoom(zoomStartPosition, position);
                zoomActive = true;
            }
        }

        private void EndZoom(MouseButton button)
        {
            // zoomMode true means the rectangle was dragged down-right and zooms into that
            // rectangle. False means it was dragged up-left and pops one zoom level.
            if (zoomEnable && zoomActive && button == MouseButton.Left)
            {
                if (zoomMode)
                {
                    ZoomIn(rectAdorner.Rect, new Rect(0, 0, chartAnalog.ActualWidth, chartAnalog.ActualHeight));
                }
                else
                {
                    ZoomOut();
                }
                // Hides the selection rectangle by collapsing it to zero size.
                rectAdorner.Rect = new Rect(0, 0, 0, 0);
            }
            zoomStart = false;
        }

        private void ZoomOut()
        {
            // With no history nothing changes, but zoomActive is still cleared so scrolling works
            // again.
            if (zoomHistory.Count > 0)
            {
                Refresh(ChartRefreshOperation.ZoomOut);
            }
            zoomActive = false;
        }

        /// <summary>
        /// 把选中的矩形区域放大到整个绘图区
        /// </summary>
        /// <param name="zoom">选中的区域</param>
        /// <param name="area">绘图区</param>
        private void ZoomIn(Rect zoom, Rect area)
        {
            // zoomActive is cleared first so that the early return for tiny rectangles also ends
            // the gesture.
            zoomActive = false;
            // A rectangle narrower or lower than one pixel, such as a click, is ignored and
            // nothing is pushed.
            if (zoom.Width < 1 || zoom.Height < 1)
            {
                return;
            }
            // Saves the current offsets, point range and each channel's range so ZoomOut can
            // restore them.
            ZoomProperty property = new ZoomProperty();
            property.LocationX = locationX;
            property.LocationY = locationY;
            property.PointRange = pointRange;
            // The rates are rectangle size over plot size. For example, a 200 px wide selection on
            // an 800 px plot gives RateX 0.25.
            property.RateX = zoom.Width / area.Width;
            property.RateY = zoom.Height / area.Height;
            foreach (var channel in analogChannels)
            {
                property.ValueRanges[channel.Key] = channel.Value.Range;
            }
            zoomHistory.Push(property);

            // The rectangle's left edge is turned into a data point before the point range
            // changes.
            zoomStartPoint = GetX(zoom.X);
            // The rectangle's top is turned into an area position, then divided by RateY because
            // vertical pixels per value grow by 1/RateY. For example, 300 with RateY 0.5 becomes
            // 600.
            zoomStartValueLocation = (lastAreaYMax - locationY - zoom.Y) / property.RateY;
            // Fewer points per division widen the view: pointRange 10 × 0.25 = 2.5.
            SetPointRange(pointRange * property.RateX);
            foreach (var channel in analogChannels.Values)
            {
                // Each division now covers RateY times the value, so curves stretch vertically.
                channel.Range *= property.RateY;
            }
            // Re-reads the scale channel so the Y-axis labels follow its new range.
            SetScaleChannel(scaleChannelIndex);
            Refresh(ChartRefreshOperation.ZoomIn);
            if (ZoomChanged != null)
            {
                // Direction.In makes OnZoomChanged divide the cursors by the rates, keeping them
                // on the same data.
                ZoomChanged(this, new ZoomChangedEventArgs(Direction.In, property));
            }
        }

        private void Zoom(Point start, Point end)
        {
            // Dragging down-right sets zoom-in mode and dragging up-left sets zoom-out mode. Other
            // diagonals leave both the rectangle and the mode unchanged.
            if (end.X - start.X >= 0.0d && end.Y - start.Y >= 0.0d)
            {
                rectAdorner.Rect = new Rect(start.X, start.Y, end.X - start.X, end.Y - start.Y);
                zoomMode = true;
            }
            else if (end.X - start.X < 0.0d && end.Y - start.Y <= 0.0)
            {
                rectAdorner.Rect = new Rect(end.X, end.Y, start.X - end.X, start.Y - end.Y);
                zoomMode = false;
            }
        }

        private void OnHScrollValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Changes made inside Refresh (isScrollHang) or during a zoom drag (zoomActive) are
            // ignored.
            if (!isScrollHang && !zoomActive)
            {
                locationX = e.NewValue;
                // The time cursors keep their area position, so their screen x shifts and they are
                // hidden once scrolled out of view.
                if (clickAdorner.TVisiable)
                {
                    double tmpValue = t1 - locationX;
                    if (tmpValue > 0 && tmpValue < chartAnalog.ActualWidth)
                    {
                        clickAdorner.T1 = tmpValue;
                        digitalClickAdorner.T1 = tmpValue;
                        clickAdorner.T1Visiable = true;
                        digitalClickAdorner.T1Visiable = true;
                    }
                    else
                    {
                        clickAdorner.T1Visiable = false;
                        digitalClickAdorner.T1Visiable = false;
                    }
                    tmpValue = t2 - locationX;
                    if (tmpValue > 0 && tmpValue < chartAnalog.ActualWidth)
                    {
                        clickAdorner.T2 = tmpValue;
                        digitalClickAdorner.T2 = tmpValue;
                        clickAdorner.T2Visiable = true;
                        digitalClickAdorner.T2Visiable = true;
                    }
                    else
                    {
                        clickAdorner.T2Visiable = false;
                        digitalClickAdorner.T2Visiable = false;
                    }
                }
                // Only the horizontal offset changed, so the last area frame is reused.
                Refresh(ChartRefreshOperation.LocationXChanged);
            }
        }

        private void OnVScrollValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same guard as the horizontal handler; only the value cursors depend on the vertical
            // offset.
            if (!isScrollHang && !zoomActive)
            {
                locationY = e.NewValue;
                if (clickAdorner.VVisiable)
                {
                    double tmpValue = lastAreaYMax - locationY - v1;
                    if (tmpValue > 0 && tmpValue < chartAnalog.ActualHeight)
                    {
                        clickAdorner.V1 = tmpValue;
                        clickAdorner.V1Visiable = true;
                    }
                    else
                    {
                        clickAdorner.V1Visiable = false;
                    }
                    tmpValue = lastAreaYMax - locationY - v2;
                    if (tmpValue > 0 && tmpValue < chartAnalog.ActualHeight)
                    {
                        clickAdorner.V2 = tmpValue;
                        clickAdorner.V2Visiable = true;
                    }
                    else
                    {
                        clickAdorner.V2Visiable = false;
                    }
                }
                // Only the vertical offset changed, so the last area frame is reused.
                Refresh(ChartRefreshOperation.LocationYChanged);
            }
        }

        private void MouseWheelHandler(object sender, MouseWheelEventArgs e)
        {
            // Other modifier combinations are ignored by the wheel.
            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.None:
                    VScroll(e.Delta);
                    break;
                case ModifierKeys.Shift:
                    HScroll(e.Delta);
                    break;
                default:
                    break;
            }
        }

        private void VScroll(int delta)
        {
            // One notch is a delta of 120 and moves 100 px. Wheel up (a positive delta) lowers the
            // value and moves the view up, clamped to the bar's range.
            double newValue = delta / 120.0 * -100 + vScroll.Value;
            if (newValue > vScroll.Maximum)
            {
                newValue = vScroll.Maximum;
            }
            else if (newValue < vScroll.Minimum)
            {
                newValue = vScroll.Minimum;
            }
            vScroll.Value = newValue;
        }

        private void HScroll(int delta)
        {
            // One notch moves 100 px. A positive delta raises the value and moves toward later
            // data, clamped to the bar's range.
            double newValue = delta / 120.0 * 100 + hScroll.Value;
            if (newValue > hScroll.Maximum)
            {
                newValue = hScroll.Maximum;
            }
            else if (newValue < hScroll.Minimum)
            {
                newValue = hScroll.Minimum;
            }
            hScroll.Value = newValue;
        }

        #endregion

        #region 计算函数
        private void GetValueRange(ChartChannel channel, out double max, out double min)
        {
            // Only histories flagged visible count. The extent starts inverted so the first sample
            // sets both ends.
            double minValue = double.MaxValue, maxValue = double.MinValue;
            for (int i = 0; i < channel.HistoryCount; ++i)
            {
                if (historyVisiable[i])
                {
                    if (channel.IsHex)
                    {
                        // Hex channels treat samples as unsigned, so -1 is measured as 4294967295
                        // and the extent matches the hex display.
                        foreach (var point in channel.GetHistory(i))
                        {
                            minValue = Math.Min((uint)point, minValue);
                            maxValue = Math.Max((uint)point, maxValue);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < channel.GetHistoryCount(i); ++j)
                        {
                            double point = channel.GetHistoryValue(i, j);
                            minValue = Math.Min(point, minValue);
                            maxValue = Math.Max(point, maxValue);
                        }
                    }
                }
            }
            // With no visible samples the range is still inverted, so it is reported as 0..0 and
            // an empty channel adds no height.
            if (maxValue < minValue)
            {
                minValue = 0;
                maxValue = 0;
            }
            max = maxValue;
            min = minValue;
        }

        private void GetValuePositionRange(ChartChannel channel, double divHeight, out double max, out double min)
        {
            double maxValue, minValue;
            GetValueRange(channel, out maxValue, out minValue);
            // Extends the range to whole divisions in pixels. For example, values -3..7 with
            // Offset 0 and Range 5 give floor(-0.6) × 23 = -23 and ceil(1.4) × 23 = 46.
            min = Math.Floor((minValue + channel.Offset) / channel.Range) * divHeight;
            max = Math.Ceiling((maxValue + channel.Offset) / channel.Range) * divHeight;
        }

        private void GetValuePositionRange(IEnumerable<ChartChannel> channels, double divHeight, out double valuePositionMax, out double valuePositionMin)
        {
            // Takes the union over all channels; an empty set is reported as 0..0.
            double positionMin = double.MaxValue, positionMax = double.MinValue;
            foreach (var channel in channels)
            {
                double channelMax, channelMin;
                GetValuePositionRange(channel, divHeight, out channelMax, out channelMin);
                positionMin = Math.Min(channelMin, positionMin);
                positionMax = Math.Max(channelMax, positionMax);
            }
            valuePositionMin = positionMin;
            valuePositionMax = positionMax;
            if (positionMin > positionMax)
            {
                valuePositionMax = 0;
                valuePositionMin = 0;
            }
        }

        private void GetPointPositionRange(IEnumerable<ChartChannel> channels, double pointRange, double divWidth, out double pointPositionMax, out double pointPositionMin)
        {
            // Takes the longest history of any channel, visible or not, and turns it into pixels.
            // The minimum is always 0.
            double posMin = 0;
            double posMax = 0;
            foreach (var channel in channels)
            {
                for (int i = 0; i < channel.HistoryCount; ++i)
                {
                    if (posMax < channel.GetHistory(i).Count)
                    {
                        posMax = channel.GetHistory(i).Count;
                    }
                }
            }
            // For example, 500 points with divWidth 36 and pointRange 10 give 1800 px.
            posMax = posMax * divWidth / pointRange;
            pointPositionMin = posMin;
            pointPositionMax = posMax;
        }
        #endregion

        #endregion
    }
}
