/*
 * Contract for loaders of saved captures: set the path and related settings, then Load builds a
 * DbModel.
 */
namespace MotionStudio.OscilloScope.DataBase
{
    /// <summary>
    /// 读取保存的示波器数据
    /// </summary>
    public interface IDbAdapter
    {
        string Path { get; set; }
        string ConnectString { get; set; }
        /// <summary>
        /// 多语言数据库的后缀
        /// </summary>
        string LanguagePostfix { get; set; }

        DbModel Load();
    }
}
