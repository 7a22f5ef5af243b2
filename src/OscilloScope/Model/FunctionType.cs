/*
 * Kinds of channel function: standard or digital.
 */
namespace MotionStudio.OscilloScope.Model
{
    /// <summary>
    /// 通道功能类型
    /// </summary>
    public enum FunctionType
    {
        Standard,
        Digital
    }
}
