/*
 * Declares how sampling results reach the scope display: whole frames keyed by channel for analog
 * and digital data, single streamed points, warnings and a stop notice.
 */
using System.Collections.Generic;

namespace MotionStudio.OscilloScope.Common
{
    /// <summary>
    /// 接收采样结果的示波器界面
    /// </summary>
    public interface IOscilloScopeHost
    {
        void ShowWarning(string message);

        /// <summary>
        /// 添加一帧数据，键为通道序号
        /// </summary>
        void AddPoints(Dictionary<int, List<int>> analog, Dictionary<int, List<int>> digital);

        /// <summary>
        /// 添加连续采样的一个数据点
        /// </summary>
        void AddPoint(int index, int value, bool isAnalog);

        void StopSample();
    }
}
