/*
 * Before any copy, the folder and every file path are passed through LocalPath.Of. A failure is
 * logged with the file list and folder, and the method reports false.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TypeLib
{
    public static class FileBackup
    {
        /// <summary>
        /// Copies each file into the folder as name_yyyyMMdd_HHmmss.ext; false when a copy fails.
        /// </summary>
        public static bool FileReserv(List<string> files, string folder)
        {
            try
            {
                folder = LocalPath.Of(folder);
                Directory.CreateDirectory(folder);
                foreach (var f in files)
                {
                    var file = LocalPath.Of(f);
                    // The timestamp is taken again for each file, so copies from one call can
                    // differ by a second. Overwrite is on, so a second backup within the same
                    // second replaces the first.
                    File.Copy(file, Path.Combine(folder,
                        $"{Path.GetFileNameWithoutExtension(file)}_{DateTime.Now:yyyyMMdd_HHmmss}{Path.GetExtension(file)}"), true);
                }
                return true;
            }
            catch (Exception e)
            {
                // Files copied before the one that failed are left in the folder.
                new Dbg(files, folder).SendLogExept(e);
                return false;
            }
        }
    }
}
