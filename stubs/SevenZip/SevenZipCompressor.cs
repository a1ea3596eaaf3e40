// Small replacement for the SevenZipSharp library, which no package registry here serves.
// Not SevenZipSharp itself: it holds only the members that Program.InitAttachments calls and
// writes ZIP archives with the framework's System.IO.Compression; no native 7z library is used.
using System.IO;
using System.IO.Compression;

namespace SevenZip
{
    public enum OutArchiveFormat
    {
        Zip
    };

    public enum CompressionMode
    {
        // Writes a new archive in place of an old one
        Create,
        // Adds to the existing archive
        Append
    };

    public class SevenZipBase
    {
        /// <summary>
        /// There is no native library to load, so the path is not used.
        /// </summary>
        public static void SetLibraryPath(string sLibraryPath)
        {
        }
    }

    public class SevenZipCompressor : SevenZipBase
    {
        public OutArchiveFormat ArchiveFormat;
        public CompressionMode CompressionMode = CompressionMode.Create;
        public bool PreserveDirectoryRoot;

        /// <summary>
        /// Stores each file under its own name.
        /// </summary>
        public void CompressFiles(string sArchiveName, params string[] saFileFullNames)
        {
            using (ZipArchive zaArchive = OpenArchive(sArchiveName))
            {
                foreach (string sFileName in saFileFullNames)
                {
                    zaArchive.CreateEntryFromFile(sFileName, GetName(sFileName));
                }
            }
        }

        /// <summary>
        /// Stores the files of the folder and its subfolders, under the folder's own name when
        /// PreserveDirectoryRoot is set.
        /// </summary>
        public void CompressDirectory(string sDirectory, string sArchiveName)
        {
            string sRoot = GetNativePath(sDirectory).TrimEnd('/', '\\');
            string sPrefix = PreserveDirectoryRoot ? GetName(sRoot) + "/" : "";
            using (ZipArchive zaArchive = OpenArchive(sArchiveName))
            {
                foreach (string sFileName in Directory.GetFiles(sRoot, "*", SearchOption.AllDirectories))
                {
                    string sEntryName = sPrefix + sFileName.Substring(sRoot.Length + 1).Replace('\\', '/');
                    zaArchive.CreateEntryFromFile(sFileName, sEntryName);
                }
            }
        }

        private ZipArchive OpenArchive(string sArchiveName)
        {
            if (CompressionMode == CompressionMode.Append && File.Exists(sArchiveName))
            {
                return ZipFile.Open(sArchiveName, ZipArchiveMode.Update);
            }
            File.Delete(sArchiveName);
            return ZipFile.Open(sArchiveName, ZipArchiveMode.Create);
        }

        // The callers join paths with backslashes, as on Windows
        private static string GetNativePath(string sPath)
        {
            return sPath.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string GetName(string sPath)
        {
            return Path.GetFileName(GetNativePath(sPath));
        }
    }
}
