/*
 * Checks Interop.CalculateINPTime on velocity and error series with threshold 3 and the series
 * length as count: settling after motion gives 2, while an error outside the band at the end, or
 * no motion at all, gives -1.
 */
using MotionStudio.OscilloScope.Model;
using Xunit;

namespace MotionStudio.OscilloScope.Tests
{
    public class InteropTests
    {
        [Theory]
        // 速度在第2点停止，偏差自第4点起保持在范围内
        [InlineData(new[] { 5, 5, 0, 0, 0, 0, 0, 0 }, new[] { 9, 8, 7, 4, 2, 1, 0, 0 }, 2)]
        // 偏差最后仍超出范围
        [InlineData(new[] { 5, 5, 0, 0, 0, 0, 0, 0 }, new[] { 9, 8, 7, 4, 2, 1, 0, 5 }, -1)]
        // 速度从未运动
        [InlineData(new[] { 0, 0, 0, 0, 0, 0, 0, 0 }, new[] { 0, 0, 0, 0, 0, 0, 0, 0 }, -1)]
        public void CalculatesSettlingTimeInSamples(int[] velocities, int[] errors, int expected)
        {
            Assert.Equal(expected, Interop.CalculateINPTime(velocities, errors, 3, (ushort)velocities.Length));
        }
    }
}
