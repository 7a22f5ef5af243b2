/*
 * Bindable row of values for one digital channel: index, axis, name, T1 and T2 values, and a
 * display brush. Each setter stores the value and raises PropertyChanged only when it differs from
 * the current one; the class holds no other logic.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace MotionStudio.OscilloScope.Model
{
    public class DigitalStatisticsViewModel : INotifyPropertyChanged
    {
        int _index;
        int _axis;
        string _name;
        double _t1;
        double _t2;
        Brush _brush;

        #region Propertys

        public int Index
        {
            get => _index;
            set
            {
                if (_index == value)
                {
                    return;
                }
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        public int Axis
        {
            get => _axis;
            set
            {
                if (_axis == value)
                {
                    return;
                }
                _axis = value;
                OnPropertyChanged(nameof(Axis));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                // Ordinal, case-sensitive comparison, so a change in letter case alone raises a
                // notification.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public double T1
        {
            get => _t1;
            set
            {
                // Exact double comparison, so any difference counts as a change.
                if (_t1 == value)
                {
                    return;
                }
                _t1 = value;
                OnPropertyChanged(nameof(T1));
            }
        }

        public double T2
        {
            get => _t2;
            set
            {
                if (_t2 == value)
                {
                    return;
                }
                _t2 = value;
                OnPropertyChanged(nameof(T2));
            }
        }

        public Brush Brush
        {
            get => _brush;
            set
            {
                // Compared with object.Equals: two nulls are equal, and null against a brush is a
                // change.
                if (Equals(_brush, value))
                {
                    return;
                }
                _brush = value;
                OnPropertyChanged(nameof(Brush));
            }
        }
        #endregion

        /// <summary>
        /// The attribute targets the event's backing delegate field, so handlers are not serialized
        /// with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
