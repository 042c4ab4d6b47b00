/*
 * Provides two string helpers: joining path segments with a backslash, and matching phone numbers
 * by their trailing eleven-digit form.
 */
using System;
using System.Text.RegularExpressions;

namespace ZALRELIN.Device.Symbian
{
    class Utilities
    {
        #region 工具

        /// <summary>
        /// "E:\\Videos" and "a.mp4" give "E:\\Videos\\a.mp4". If both sides already carry a
        /// separator, both are kept, so "a\\" and "\\b" give "a\\\\b".
        /// </summary>
        public static string PathCombile(string path, string path2)
        {
            if (String.IsNullOrEmpty(path))
            {
                return path2;
            }
            if (String.IsNullOrEmpty(path2))
            {
                return path;
            }
            if (path[path.Length - 1] != '\\' && path2[0] != '\\')
            {
                return path + '\\' + path2;
            }
            return path + path2;
        }

        /// <summary>
        /// The greedy prefix leaves group 1 as the last eleven digits, starting with 1, at the end
        /// of the string. For example, "0013912345678" captures "13912345678".
        /// </summary>
        static readonly Regex MOBILE_REGEX = new Regex(@"^.*(1\d{10})$");
        /// <summary>
        /// 判断两个手机号是否匹配.
        /// </summary>
        public static bool MobileNumberEquals(string num1, string num2)
        {
            // Two nulls, or identical strings, return here. A single null reaches Regex.Match,
            // which throws ArgumentNullException.
            if (num1 == num2)
            {
                return true;
            }
            Match m = MOBILE_REGEX.Match(num1);
            if (m != null && m.Success)
            {
                num1 = m.Groups[1].Value;
                m = MOBILE_REGEX.Match(num2);
                // If num2 has no such tail, it is compared raw against num1's normalized tail.
                if (m != null && m.Success)
                {
                    num2 = m.Groups[1].Value;
                }
                if (num1 == num2)
                {
                    return true;
                }
            }
            // When num1 has no matching tail, only exact equality above counts.
            return false;
        }
        #endregion
    }
}
