/*
 * Tests offline viewing, each in its own temporary folder that Dispose deletes (xUnit creates one
 * class instance per test). It loads an XML .lscsf capture through the adapter chosen by
 * extension, and checks that an unknown extension throws. It extracts the osc and par entries of
 * an .opz archive through OscilloScopeManager. It also checks that OpzArchive's create mode
 * replaces a file, and that an archive without the scope entry fails.
 */
using System;
using System.IO;
using System.IO.Compression;
using MotionStudio.OscilloScope.Common;
using MotionStudio.OscilloScope.DataBase;
using Xunit;

namespace MotionStudio.OscilloScope.Tests
{
    /// <summary>
    /// 离线查看：示波器文件与压缩文件
    /// </summary>
    public class OfflineTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoadsCaptureFileWithChannelsAndValues()
        {
            string path = Path.Combine(folder, "capture.lscsf");
            File.WriteAllText(path,
                "<DbModel><Interval>0.5</Interval><Channels>" +
                "<DbChannel><Index>1</Index><IsAnalog>true</IsAnalog><Axis>1</Axis><Name>速度</Name><Color>Red</Color>" +
                "<Range>100</Range><Offset>-20</Offset><IsHex>false</IsHex><Scale>1</Scale><Values><int>3</int><int>-4</int></Values></DbChannel>" +
                "<DbChannel><Index>2</Index><IsAnalog>false</IsAnalog><Values><int>1</int><int>0</int></Values></DbChannel>" +
                "</Channels></DbModel>");

            // The factory is given the extension without its dot, and the path must be set before
            // Load reads it.
            IDbAdapter adapter = DbAdapterFactory.Create("lscsf");
            adapter.Path = path;
            DbModel model = adapter.Load();

            Assert.Equal(0.5, model.Interval);
            Assert.Equal(2, model.Channels.Count);
            Assert.Equal("速度", model.Channels[0].Name);
            // The second channel gives only Index, IsAnalog and Values, so loading has to accept
            // omitted elements.
            Assert.Equal(-20, model.Channels[0].Offset);
            Assert.Equal(1, model.Channels[0].Scale);
            Assert.Equal(new[] { 3, -4 }, model.Channels[0].Values);
            Assert.False(model.Channels[1].IsAnalog);
            Assert.Equal(new[] { 1, 0 }, model.Channels[1].Values);
        }

        [Fact]
        public void RefusesUnknownExtension()
        {
            Assert.Throws<NotSupportedException>(() => DbAdapterFactory.Create("csv"));
        }

        [Fact]
        public void ExtractsScopeAndParameterFiles()
        {
            string path = Path.Combine(folder, "scope.opz");
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("osc").Open()))
                {
                    writer.Write("scope");
                }
                using (var writer = new StreamWriter(archive.CreateEntry("par").Open()))
                {
                    writer.Write("parameters");
                }
            }
            string scopePath = null, paramPath = null;

            // Both paths start null and are filled through ref; the test checks the scope file's
            // extension and both files' contents, not where they are written.
            OscilloScopeManager.ExtractScopeFile(path, ref scopePath, ref paramPath);

            Assert.Equal(".lscsf", Path.GetExtension(scopePath));
            Assert.Equal("scope", File.ReadAllText(scopePath));
            Assert.Equal("parameters", File.ReadAllText(paramPath));
        }

        [Fact]
        public void NewArchiveReplacesExistingFile()
        {
            string path = Path.Combine(folder, "saved.opz");
            File.WriteAllText(path, "old");

            // Creating over an existing file truncates it, so disposing at once leaves a valid zip
            // with no entries instead of the old text.
            new OpzArchive(path, true).Dispose();

            using (var archive = ZipFile.OpenRead(path))
            {
                Assert.Empty(archive.Entries);
            }
        }

        [Fact]
        public void ArchiveWithoutScopeFileFails()
        {
            string path = Path.Combine(folder, "empty.opz");
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Only an unrelated entry is written, so neither osc nor par exists and extraction
                // must throw FileNotFoundException, as OpzArchive.Extract does for a missing
                // entry.
                archive.CreateEntry("other");
            }
            string scopePath = null, paramPath = null;

            Assert.Throws<FileNotFoundException>(() => OscilloScopeManager.ExtractScopeFile(path, ref scopePath, ref paramPath));
        }
    }
}
