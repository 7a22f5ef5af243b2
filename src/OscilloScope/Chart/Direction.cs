namespace MotionStudio.Plot
{
    /// <summary>
    /// 缩放方向
    /// </summary>
    public enum Direction
    {
        In,
        Out
    }
}
