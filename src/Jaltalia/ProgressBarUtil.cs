/*
 * Turns a value and a total into a percentage cut down to one decimal place, and falls back to 0
 * when the division gives infinity or NaN. It also formats a percentage as a whole-number string
 * for display.
 */
using System;
using UnityEngine;

namespace Jaltalia
{
    /// <summary>
    /// プログレスバー計算用のUtilクラス.
    /// </summary>
    public static class ProgressBarUtil
    {
        /// <summary>
        /// value値／sumValue値により、Percentage値を生成する
        /// </summary>
        /// <param name="value">value値</param>
        /// <param name="sumValue">value値を割合計算する際に設定する総和値</param>
        public static float CreatePercentageFloatValue(float value, float sumValue)
        {
            float percent = 0;

            // Multiplying by 1000 before Floor and dividing by 10 after keeps one decimal: 1 of 3
            // gives 333.33, floored to 333, then 33.3. A zero total gives infinity or NaN, which
            // the next check turns into 0.
            percent = (float)(Math.Floor((value * 1f) / (sumValue * 1f) * 100f * 10f) / 10f);

            if (FloatHelper.IsFloatValueException(percent))
            {
                percent = 0;
            }

            return percent;
        }

        /// <summary>
        /// float型のpercentage値により、表示する用のstring型のパーセント値を返す.
        /// </summary>
        /// <param name="percentage">percentage値</param>
        public static string CreatePercentageString(float percentage)
        {
            // AwayFromZero rounds halves up for positive values, so 33.5 shows as "34" and 32.5 as
            // "33", not the even-rounded "32".
            return Math.Round(percentage, MidpointRounding.AwayFromZero).ToString();
        }
    }
}
