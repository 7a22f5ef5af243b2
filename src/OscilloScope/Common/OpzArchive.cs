/*
 * Opens an .opz zip either for reading or, when create is true, as a new file that replaces any
 * existing one (File.Create truncates it), and extracts single entries to files; Dispose closes
 * the archive and its stream.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace MotionStudio.OscilloScope.Common
{
    /// <summary>
    /// 示波器压缩文件(.opz)：zip格式，osc为示波器文件，par为参数文件
    /// </summary>
    public class OpzArchive : IDisposable
    {
        private readonly ZipArchive archive;

        public OpzArchive(string path, bool create)
        {
            archive = create ? new ZipArchive(File.Create(path), ZipArchiveMode.Create) : ZipFile.Open(path, ZipArchiveMode.Read);
        }

        /// <summary>
        /// 解压指定的条目到目标文件
        /// </summary>
        public void Extract(string destinationPath, string entryName)
        {
            ZipArchiveEntry entry = archive.GetEntry(entryName);
            if (entry == null)
            {
                // A missing entry throws rather than being skipped, so callers notice an
                // incomplete archive.
                throw new FileNotFoundException(entryName);
            }
            entry.ExtractToFile(destinationPath, true);
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
