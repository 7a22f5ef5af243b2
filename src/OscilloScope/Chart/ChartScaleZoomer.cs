#region Using Directives
using System;
using System.Collections.Generic;
using MotionStudio.Plot;
#endregion

namespace MotionStudio.Controls.Chart
{
    //Property information of zoom
    public class ZoomProperty
    {

        public ZoomProperty()
        {
            // ValueRanges starts empty rather than null, so entries can be added or looked up at
            // once; the public setter can still replace it.
            ValueRanges = new Dictionary<int,double>() { };
        }
        //Coordinate information of Zoom movement
        public double LocationX { get; set; }

        //Range of number of points
        public double PointRange { get; set; }

        //Value range
        public Dictionary<int, double> ValueRanges { get; set; }

        //Coordinate information of Zoom movement
        public double LocationY {get; set;}

        //Zoom magnification
        public double RateX { get; set; }

        //Zoom magnification
        public double RateY { get; set; }
    }

    public class ZoomChangedEventArgs:EventArgs
    {
        public ZoomChangedEventArgs() : base()
        {
        }
        /// <summary>
        /// Both arguments are stored as given, with no null check on prop.
        /// </summary>
        public ZoomChangedEventArgs(Direction direct, ZoomProperty prop)
        {
            this.Direction = direct;
            this.ZoomProperty = prop;
        }
        public Direction Direction { get; set; }
        public ZoomProperty ZoomProperty{ get; set; }
    }


}
