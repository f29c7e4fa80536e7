using System;
using System.IO;
using System.Windows.Forms;

namespace TypeLib
{
    /// <summary>
    /// An object of type T kept as XML in a file. With inStartupPath the file name is taken
    /// relative to the exe's folder.
    /// </summary>
    public class MySetting<T> where T : new()
    {
        private readonly string _fileName;

        public T Data { get; set; }

        public MySetting(string fileName, bool inStartupPath = false)
        {
            _fileName = inStartupPath ? Application.StartupPath + "\\" + fileName : fileName;
            Data = new T();
        }

        /// <summary>
        /// Reads Data from the file; when the file is missing or unreadable Data is a new T and
        /// notFound is called to fill it.
        /// </summary>
        public void Load(Action notFound = null)
        {
            var data = MyXml.ObjectFromFileXml<T>(_fileName, out bool ok);
            if (ok && data != null)
            {
                Data = data;
                return;
            }
            Data = new T();
            notFound?.Invoke();
        }

        public void Store(string comment = "")
        {
            MyXml.ObjectToFileXml(_fileName, Data);
        }
    }
}
