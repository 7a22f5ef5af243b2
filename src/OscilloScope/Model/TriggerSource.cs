/*
 * Immutable trigger source that pairs a numeric value with its display name.
 */
namespace MotionStudio.Model.Scope
{
    /// <summary>
    /// 触发源
    /// </summary>
    public class TriggerSource
    {
        public TriggerSource(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; }
        public string Name { get; }
    }
}
