/*
 * Reads an .lscsf capture by XML-deserializing a DbModel from the file at Path.
 */
using System.IO;
using System.Xml.Serialization;

namespace MotionStudio.OscilloScope.DataBase
{
    /// <summary>
    /// 示波器文件(.lscsf)：DbModel的XML
    /// </summary>
    public class LscsfDbAdapter : IDbAdapter
    {
        public string Path { get; set; }
        public string ConnectString { get; set; }
        public string LanguagePostfix { get; set; }

        public DbModel Load()
        {
            // Path must be set. The stream is closed even when deserialization throws.
            using (FileStream stream = File.OpenRead(Path))
            {
                return (DbModel)new XmlSerializer(typeof(DbModel)).Deserialize(stream);
            }
        }
    }
}
