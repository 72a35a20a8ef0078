using System;
using System.Globalization;

namespace Jaltalia
{
    /// <summary>
    /// 文字列変換のヘルパー
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Parses a date such as "2024-04-01" or "2024-04-01T00:00:00+09:00"; a bad string throws.
        /// </summary>
        public static DateTime ToDateTime(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
