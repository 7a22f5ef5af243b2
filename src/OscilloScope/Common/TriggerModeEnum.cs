/*
 * Trigger sources coded 0 to 2: immediate, analog-channel or digital-channel triggering.
 */
namespace MotionStudio.OscilloScope.Common
{
    /// <summary>
    /// 触发方式（寄存器40453的第6、7位）
    /// </summary>
    public enum TriggerModeEnum
    {
        Immediately = 0,
        AnalogChannel = 1,
        DigitalChannel = 2
    }
}
