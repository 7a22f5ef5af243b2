/*
 * Immutable trigger mode that pairs a numeric value with its display name.
 */
namespace MotionStudio.Model.Scope
{
    /// <summary>
    /// 触发模式
    /// </summary>
    public class TriggerMode
    {
        public TriggerMode(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; }
        public string Name { get; }
    }
}
