/*
 * Holds a settling-time calculation over sampled velocity and position error arrays, each of which
 * must hold at least count items.
 */
namespace MotionStudio.OscilloScope.Model
{
    public static class Interop
    {
        /// <summary>
        /// 计算到位时间（采样点数）：从速度由运动变为静止(0)的点起，
        /// 到此后所有偏差都不超过到位范围的第一个点为止；没有检测到时返回-1
        /// </summary>
        /// <param name="velocities">速度</param>
        /// <param name="errors">位置偏差的绝对值</param>
        /// <param name="inpRange">到位范围</param>
        /// <param name="count">采样点数</param>
        public static int CalculateINPTime(int[] velocities, int[] errors, uint inpRange, ushort count)
        {
            int stop = -1;
            bool moving = false;
            for (int i = 0; i < count; i++)
            {
                if (velocities[i] != 0)
                {
                    moving = true;
                }
                else if (moving)
                {
                    // stop is the first zero velocity after any nonzero one. With no motion, or no
                    // stop after it, the result is −1.
                    stop = i;
                    break;
                }
            }
            if (stop < 0)
            {
                return -1;
            }

            // Scanning back from the end, settle reaches the earliest point from stop onward after
            // which every error is within range. For example, velocities 0,5,5,0,0, errors
            // 9,9,9,6,1 and range 4 give stop 3, settle 4, result 1. If the last error is out of
            // range, settle stays at count and the result is −1.
            int settle = count;
            for (int i = count - 1; i >= stop && errors[i] <= inpRange; i--)
            {
                settle = i;
            }
            return settle == count ? -1 : settle - stop;
        }
    }
}
