/*
 * Measures elapsed milliseconds with HALCON's HSystem.CountSeconds clock; the start point is taken
 * on construction and again by every Reset.
 */
using HalconDotNet;
using System;

namespace Brivono.Common
{
    public class TimeCount
    {
        private double _startTime = 0;

        public TimeCount()
        {
            Reset();
        }

        /// <summary>
        /// 重置计时器
        /// </summary>
        public void Reset()
        {
            _startTime = HSystem.CountSeconds();
        }

        /// <summary>
        /// 获取从开始到调用这个方法的毫秒数
        /// </summary>
        public double GetTime()
        {
            // Seconds difference times 1000, rounded to one decimal: 0.01234 s gives 12.3.
            return Math.Round((HSystem.CountSeconds() - _startTime) * 1000, 1);
        }
    }
}
