/*
 * Picks the IDbAdapter for a saved file by its extension; only lscsf is recognised.
 */
using System;

namespace MotionStudio.OscilloScope.DataBase
{
    public static class DbAdapterFactory
    {
        /// <summary>
        /// 根据文件扩展名创建相应的IDbAdapter对象
        /// </summary>
        /// <param name="extension">不含点的扩展名</param>
        public static IDbAdapter Create(string extension)
        {
            // The extension is compared case-insensitively and without the dot. Any other value,
            // null included, throws NotSupportedException carrying that value.
            if (string.Equals(extension, "lscsf", StringComparison.OrdinalIgnoreCase))
            {
                return new LscsfDbAdapter();
            }
            throw new NotSupportedException(extension);
        }
    }
}
