/*
 * Holds the statistics shown for one analog channel: T1, T2 and TDiff; V1, V2 and VDifference;
 * Max, Min, Mean and ValidValue; and the channel's Index, Axis, Name, Unit and Brush. Nothing is
 * computed here, so whoever fills a row must set the difference values along with the values they
 * come from. Every setter returns early when the new value equals the stored one and otherwise
 * only stores it.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace MotionStudio.OscilloScope.Model
{
    /// <summary>
    /// 统计区域模拟通道ViewModel
    /// </summary>
    public class AnalogStatisticsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The field: target applies NonSerialized to the compiler-generated delegate field behind
        /// the event, so any attached handlers are not carried along by binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        int index;

        public int Index
        {
            get { return index; }
            set
            {
                if (index == value)
                {
                    return;
                }

                index = value;
            }
        }

        int axis;

        public int Axis
        {
            get { return axis; }
            set
            {
                if (axis == value)
                {
                    return;
                }

                axis = value;
            }
        }

        string name;

        public string Name
        {
            get { return name; }
            set
            {
                // String == compares contents ordinally, and two nulls count as equal, so
                // assigning null again is skipped.
                if (name == value)
                {
                    return;
                }

                name = value;
            }
        }

        double t1;

        public double T1
        {
            get { return t1; }
            set
            {
                // Double == treats NaN as unequal to itself, so assigning NaN to a field already
                // holding NaN passes this guard and is stored again; the same holds for every
                // double setter here.
                if (t1 == value)
                {
                    return;
                }

                t1 = value;
            }
        }

        double t2;

        public double T2
        {
            get { return t2; }
            set
            {
                if (t2 == value)
                {
                    return;
                }

                t2 = value;
            }
        }

        /// <summary>
        /// Not derived from T1 and T2 here; a caller that changes either cursor value must also set
        /// this.
        /// </summary>
        double tDiff;

        public double TDiff
        {
            get { return tDiff; }
            set
            {
                if (tDiff == value)
                {
                    return;
                }

                tDiff = value;
            }
        }

        double max;

        public double Max
        {
            get { return max; }
            set
            {
                if (max == value)
                {
                    return;
                }

                max = value;
            }
        }

        double min;

        public double Min
        {
            get { return min; }
            set
            {
                if (min == value)
                {
                    return;
                }

                min = value;
            }
        }

        double mean;

        public double Mean
        {
            get { return mean; }
            set
            {
                if (mean == value)
                {
                    return;
                }

                mean = value;
            }
        }

        double validValue;

        public double ValidValue
        {
            get { return validValue; }
            set
            {
                if (validValue == value)
                {
                    return;
                }

                validValue = value;
            }
        }

        double v1;

        public double V1
        {
            get { return v1; }
            set
            {
                if (v1 == value)
                {
                    return;
                }

                v1 = value;
            }
        }

        double v2;

        public double V2
        {
            get { return v2; }
            set
            {
                if (v2 == value)
                {
                    return;
                }

                v2 = value;
            }
        }

        double vDiff;

        public double VDifference
        {
            get { return vDiff; }
            set
            {
                if (vDiff == value)
                {
                    return;
                }

                vDiff = value;
            }
        }

        string unit;

        public string Unit
        {
            get { return unit; }
            set
            {
                if (unit == value)
                {
                    return;
                }

                unit = value;
            }
        }

        Brush brush;

        public Brush Brush
        {
            get { return brush; }
            set
            {
                // The static object.Equals accepts nulls on either side, so replacing a null brush
                // with null is skipped, while two distinct brush objects are compared by the brush
                // type's own Equals.
                if (Equals(brush, value))
                {
                    return;
                }

                brush = value;
            }
        }
    }
}
