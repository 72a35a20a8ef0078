/*
 * Flags a float as unusable when it is positive or negative infinity or NaN; finite values,
 * including zero, return false. ProgressBarUtil uses it to replace a failed division result with
 * zero.
 */
namespace Jaltalia
{
    /// <summary>
    /// float変数に対応したソースヘルパー
    /// </summary>
    public static class FloatHelper
    {
        /// <summary>
        /// Float変数の値を比較して対象の数値が不正値かチェックする.
        /// 不正値とは例えば、無限大、マイナス無限大、NaNなどを指す.
        /// 引数の値が上記のいずれかの場合は、不正値とする.
        /// </summary>
        /// <param name="value">比較するFloat変数の値</param>
        /// <returns>true:不正値, false:不正値ではない</returns>
        public static bool IsFloatValueException(float value)
        {
            bool isException = false;
            if (
                float.IsInfinity(value) ||
                float.IsNegativeInfinity(value) ||
                float.IsNaN(value)
                )
            {
                isException = true;
            }
            return isException;
        }
    }
}
