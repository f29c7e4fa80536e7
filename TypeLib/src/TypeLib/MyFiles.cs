/*
 * Provides file helpers for a folder picker, recursive deleting and restoring of marked files, MD5
 * hex digests, and a recursive file lister. The delete and restore methods walk subfolders by
 * recursion and combine each folder's success flag, so one failure makes the result false while
 * the remaining files and folders are still processed. MyListFiles does all of its scanning inside
 * its constructor, so ListFiles reflects the folder as it was at construction.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using JalnetixControls.AddControl;
using UpdateLibrary;

namespace TypeLib
{
    public class MyFiles
    {

        /// <summary>
        /// Returns false when the dialog is cancelled. An empty or missing newDir is replaced by
        /// the drive root of the startup path before the dialog opens, so newDir keeps that root
        /// even on cancel.
        /// </summary>
        public static bool SetFolder(ref string newDir, string lastFolder = "")
        {
            if (newDir == "" || !Directory.Exists(newDir))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(Application.StartupPath);
                newDir = dirInfo.Root.Name;
            }
            FolderBrowserDialog d = new FolderBrowserDialog { SelectedPath = newDir };
            if (d.ShowDialog() != DialogResult.OK) return false;

            // Example: lastFolder "Data" with selection "C:\Work" becomes "\Data", giving
            // "C:\Work\Data". With selection "C:\", which already ends in a separator, no
            // backslash is added, giving "C:\Data".
            if (lastFolder != "" & !lastFolder.StartsWith("\\") & !d.SelectedPath.EndsWith("\\")) lastFolder = "\\" + lastFolder;

            // A selection that already ends in lastFolder is kept as is, so the subfolder is not
            // appended twice.
            if (lastFolder != "" & !d.SelectedPath.EndsWith(lastFolder))
                newDir = d.SelectedPath + lastFolder;
            else
                newDir = d.SelectedPath;
            return true;
        }
        /// <summary>
        /// Удаляет временные файлы в папке, если есть вложения - удаляет по рекурсии так-же. В случае ошибки выводит результат false (но работа не останавливается)
        /// </summary>
        /// <param name="dir">Папка, в которой удаляются файлы</param>
        /// <param name="downDir">Удалять вложенные папки?</param>
        public static bool DeleteTmpFiles(string dir, bool downDir = true)
        {
            bool retb = true;

            //тмп-файлы
            DirectoryInfo inf = new DirectoryInfo(dir);
            for (int i = inf.GetFiles().Length - 1; i >= 0; i--)
            {
                FileInfo fInf = new FileInfo(inf.GetFiles()[i].FullName);
                // Only names starting with '#' or containing "конф" are deleted. Every other file
                // is left in place.
                if (fInf.Name.StartsWith("#") | fInf.Name.IndexOf("конф") != -1)
                {
                    try
                    {
                        File.Delete(inf.GetFiles()[i].FullName);
                    }
                    catch
                    {
                        // A file that cannot be deleted clears the flag, and the loop goes on to
                        // the next file.
                        retb = false;
                        continue;
                    }
                }
            }

            if (downDir)
            {
                for (int i = 0; i < inf.GetDirectories().Length; i++)
                {
                    // &= does not short-circuit, so every subfolder is still processed after a
                    // failure.
                    retb &= DeleteTmpFiles(inf.GetDirectories()[i].FullName, true);
                }
            }

            return retb;
        }
        /// <summary>
        /// Восстанавливает временные файлы (начинающиеся с # или ~) в папке, если есть вложения - восстанавливает по рекурсии так-же. В случае ошибки выводит результат false (но работа не останавливается)
        /// </summary>
        /// <param name="dir">Папка, в которой восстанавливаются файлы</param>
        /// <param name="downDir">Обрабатывать вложенные папки?</param>
        public static bool RestoreTmpFiles(string dir, bool downDir = true)
        {
            bool retb = true;

            //тмп-файлы
            DirectoryInfo inf = new DirectoryInfo(dir);
            // The listing is read once: each delete and rename below reorders the folder's.
            FileInfo[] files = inf.GetFiles();
            for (int i = files.Length - 1; i >= 0; i--)
            {
                FileInfo fInf = new FileInfo(files[i].FullName);
                // Names starting with '#' or '~' are restored.
                if (fInf.Name.StartsWith("#") | fInf.Name.StartsWith("~"))
                {
                    try
                    {
                        // The target name drops the first character, in the same folder. For
                        // example "#report.doc" becomes "report.doc".
                        string newFileName = files[i].Directory + @"\" + files[i].Name.Substring(1);
                        // An existing target is removed first because File.Move throws when the
                        // destination exists. If this delete fails, the marked file stays under
                        // its old name and the flag turns false.
                        File.Delete(newFileName);
                        File.Move(files[i].FullName, newFileName);
                    }
                    catch
                    {
                        retb = false;
                        continue;
                    }
                }
            }

            if (downDir)
            {
                for (int i = 0; i < inf.GetDirectories().Length; i++)
                {
                    retb &= RestoreTmpFiles(inf.GetDirectories()[i].FullName, true);
                }
            }

            return retb;
        }

        /// <summary>
        /// Hashes the whole file opened read-only and returns lowercase hex.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            var sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // "x2" writes two lowercase digits per byte, for example 10 becomes "0a", so the
                // 16-byte MD5 gives 32 characters.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gives the same hex format as GetMD5HashFromFile, for data already in memory.
        /// </summary>
        public static string GetMD5HashFromBytes(byte[] strBytes)
        {
            var md5 = new MD5CryptoServiceProvider();
            var retVal = md5.ComputeHash(strBytes);

            var sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }


        public class MyListFiles
        {
            private readonly MyObject<InfoFile> _listFiles;
            private readonly string _startDir;
            private readonly String[] _notDir;
            private readonly String[] _onlyExt;
            private readonly String[] _notExt;
            private readonly bool _notSubDir;
            public InfoFile[] ListFiles { get { return _listFiles.MyObj; } }

            private void ScanFiles(string dir)
            {
                DirectoryInfo inf = new DirectoryInfo(dir);
                for (int i = 0; i < inf.GetFiles().Length; i++)
                {
                    var info = new FileInfo(inf.GetFiles()[i].FullName);

                    // The extension is compared without its dot and case-sensitively. "a.TXT"
                    // matches only "TXT", and a file with no extension gives "", so onlyExt skips
                    // it unless the list holds "".
                    if (_onlyExt != null && !_onlyExt.Contains(info.Extension.Replace(".", "")))
                        continue;

                    // notExt is checked after onlyExt, so a file must pass both filters.
                    if (_notExt != null && _notExt.Contains(info.Extension.Replace(".", "")))
                        continue;

                    InfoFile newInfo = new InfoFile
                    {
                        FileDate = info.LastWriteTime,
                        FileDir = info.DirectoryName.Substring(_startDir.Length),
                        FileLength = info.Length,
                        FileName = info.Name,
                        FullFileName = info.FullName
                    };
                    _listFiles.Add(newInfo);
                }


                if (!_notSubDir)
                {
                    for (int i = 0; i < inf.GetDirectories().Length; i++)
                    {
                        // notDir entries are matched as exact full paths. A skipped folder's own
                        // subfolders are not scanned either.
                        if (_notDir != null && _notDir.Contains(inf.GetDirectories()[i].FullName))
                            continue;

                        ScanFiles(inf.GetDirectories()[i].FullName);
                    }
                }

            }

            /// <summary>
            /// The whole scan runs here. notSubDir set to true lists only the files directly in
            /// dir.
            /// </summary>
            public MyListFiles(string dir, String[] notDir = null, String[] onlyExt = null, String[] notExt = null, bool notSubDir = false)
            {
                // The folder as DirectoryName gives it for a file right in it: full, with no closing
                // separator (but at a drive root), so FileDir is cut at the same place.
                _startDir = new FileInfo(Path.Combine(dir, "_")).DirectoryName;
                _notDir = notDir;
                _onlyExt = onlyExt;
                _notExt = notExt;
                _notSubDir = notSubDir;
                // The list must exist before ScanFiles runs, because ScanFiles adds to it.
                _listFiles = new MyObject<InfoFile>();
                ScanFiles(dir);
            }
        }

    }
}
