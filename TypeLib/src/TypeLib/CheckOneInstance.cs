using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace TypeLib
{
    /// <summary>
    /// Whether another copy of the program (from the same folder) runs. A name stands for a lock
    /// each process may hold: a file name.pid.lock in the temp folder with its first byte locked
    /// (FileStream.Lock is seen by other processes under Mono too, a named Mutex is not). The lock
    /// goes with the process; its file is removed when the program ends.
    /// </summary>
    public static class CheckOneInstance
    {
        private static readonly Dictionary<string, FileStream> Held = new Dictionary<string, FileStream>();
        private static Mutex _restart;

        /// <summary>Held by every running copy.</summary>
        public static string MutexName => "Lesenka_" + MyFiles.GetMD5HashFromBytes(Encoding.UTF8.GetBytes(Application.StartupPath.ToUpperInvariant()));

        /// <summary>Held by a copy that restarts itself after an update, until it has ended.</summary>
        public static string MutexNameTmp => MutexName + "_tmp";

        /// <summary>The restart mutex (RestartProgramm); while this copy has it, it holds MutexNameTmp.</summary>
        public static Mutex RestartMutex
        {
            get { return _restart; }
            set
            {
                _restart = value;
                Hold(MutexNameTmp);
            }
        }

        /// <summary>Whether another copy runs; with hold this copy holds MutexName too.</summary>
        public static bool IsInstanceExist(bool hold)
        {
            if (hold) Hold(MutexName);
            return IsInstExist(MutexName);
        }

        /// <summary>Whether another process holds the name.</summary>
        public static bool IsInstExist(string mutexName)
        {
            foreach (var file in Directory.GetFiles(Path.GetTempPath(), mutexName + ".*.lock"))
            {
                if (file == LockFile(mutexName)) continue;
                try
                {
                    using (var fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete))
                    {
                        fs.Lock(0, 1);
                        fs.Unlock(0, 1);
                    }
                }
                catch (FileNotFoundException)
                {
                }
                catch (IOException)
                {
                    return true;
                }
            }
            return false;
        }

        private static string LockFile(string name)
        {
            return Path.Combine(Path.GetTempPath(), name + "." + Process.GetCurrentProcess().Id + ".lock");
        }

        private static void Hold(string name)
        {
            lock (Held)
            {
                if (Held.ContainsKey(name)) return;
                string file = LockFile(name);
                var fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
                // Another process may be testing this lock for a moment.
                for (int i = 0;; i++)
                {
                    try
                    {
                        fs.Lock(0, 1);
                        break;
                    }
                    catch (IOException) when (i < 50)
                    {
                        Thread.Sleep(20);
                    }
                }
                Held[name] = fs;
                EventHandler release = (s, e) =>
                {
                    fs.Dispose();
                    File.Delete(file);
                };
                AppDomain.CurrentDomain.ProcessExit += release;
                AppDomain.CurrentDomain.DomainUnload += release;
            }
        }
    }
}
