using System.IO;
using System.Text;

namespace TypeLib
{
    public static class MyOther
    {
        /// <summary>
        /// The text of downloaded bytes: by their byte order mark, UTF-8 without one.
        /// </summary>
        public static string GetString(byte[] bytes)
        {
            using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
                return reader.ReadToEnd();
        }
    }
}
