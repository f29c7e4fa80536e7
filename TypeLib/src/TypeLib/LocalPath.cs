using System.IO;

namespace TypeLib
{
    /// <summary>
    /// The program builds its paths with '\'; on a system whose separator is '/' they are turned
    /// into that system's form before a file is opened.
    /// </summary>
    internal static class LocalPath
    {
        public static string Of(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
