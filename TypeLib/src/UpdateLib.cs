/*
 * Brings an installation up to date from a remote update service: first the database structure,
 * then the program files, then a restart into the new copy. UpdateTelvoRa.StartUpdate is the entry
 * point and runs in that order. It checks the admin settings first. When MySender.DBVer is lower
 * than the published version, it runs the downloaded script inside one transaction and stores the
 * new version. It then calls UpdateFileProg, and calls RestartProgramm only when files were
 * replaced. UpdateFileProg checks the whole download by MD5, renames files marked for removal with
 * a '#' prefix, then writes each new file and checks it against its own hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Data.SqlClient;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using TypeLib;
using TypeLib.ServiceTelvoRa;
using UpdateLibrary;
using TelvoRaServiceUpdate;


    public class UpdateLib
    {
        /// <summary>
        /// Обновление файлов с прогрессом выполнения
        /// </summary>
        public static bool UpdateFileProg(MessageDebug message)
        {
            var d = new Dbg();
            // A null sink is replaced by the no-op LogMessage, so every later message call can be
            // made without a null check.
            if(message == null) message = LogMessage;
            // The factory is declared outside the try so the catch can abort it; it is still null
            // when the failure comes before GetChannelWCF.
            ChannelFactory<TelvoRaUpdateContract> cf = null;
            try
            {
                // Throwing sends control to the catch, so a noupdate.txt file makes the method log
                // a failure and return false.
                if (File.Exists(Application.StartupPath + "\\noupdate.txt")) throw new Exception("find noupdate.txt");


                message("LogOpenChanel", "Открытие канала связи ...", 1);

                // Удалить старые файлы и т.д.
                if (!MyFiles.DeleteTmpFiles(Application.StartupPath)) throw new Exception("Error delete tmp files ... Update finished ...");

                MyFiles.MyListFiles myFiles = new MyFiles.MyListFiles(Application.StartupPath);

                cf = Update.GetChannelWCF(5, 5, 60, 600);
                TelvoRaUpdateContract server = cf.CreateChannel();
                InfoFile[] unLoad;   // Массив файлов для удаления без переименования
                InfoFile[] forLoad;  // Массив файлов для загрузки

                message("LogFindUpdateFiles", "Поиск обновлений файлов ...", 1);
                // Получить список файлов к обновлению
                server.SynchronizedInstallFile(myFiles.ListFiles, MySender.IdProg, out unLoad, out forLoad);

                // Если список пуст, их обновлений нет
                if (forLoad.Length == 0)
                {
                    // An empty forLoad means nothing changed: the channel closes normally and
                    // false tells StartUpdate not to restart.
                    message("LogUpdateNotFound", "Обновлений не найдено ...", 2);
                    cf.Close();
                    return false;
                }

                message("LogUpdateFound", "Найдено обновление ...", 1);

                // Подсчет размера файлов
                long sumLen = forLoad.Sum(t => t.FileLength);

                message("LogStartDownloadNewFiles", "Начало загрузки новых файлов ...", 1);
                FilesList filesList = new FilesList
                {
                    Fileinfo = forLoad,
                    Razd = MySender.IdProg
                };
                // sumLen is the total unpacked size of all files, and it sizes both the read of
                // the packed stream and the decompression.
                using (var stMd5 = server.DownloadInstallFilePackMd5(filesList))
                {
                    cf.Close();  // закрыть канал

                    // Перекидать в буфер
                    if (int.MaxValue < sumLen) throw new Exception("int.MaxValue < sumLen");
                    // The int.MaxValue guard just above makes the Convert.ToInt32 calls below
                    // safe; a total of 3 GB would throw instead of overflowing.
                    byte[] packed;
                    MyCompress.ReadAllBytesFromStream(stMd5.File, Convert.ToInt32(sumLen), out packed);

                    // Закрыть поток 
                    stMd5.File.Close();

                    // Проверка MD5 ХЭШа
                    var hash = MyFiles.GetMD5HashFromBytes(packed);
                    // A hash mismatch on the packed buffer returns false before any installed file
                    // is renamed or written.
                    if (hash != stMd5.MD5HashCompress) return false;

                    message("LogStartUnPackData", "Загрузка завершена, начало распаковки ...", 1);

                    // Распаковка буфера
                    byte[] unpacked;
                    if (!MyCompress.ZipDeCompress(packed, Convert.ToInt32(sumLen), out unpacked))
                    {
                        cf.Close(); //закрыть канал
                        message("ErrUnpackData", "Ошибка распаковки файлов !!!", 3);
                        return false;
                    }

                    // Проверка MD5 ХЭШа
                    hash = MyFiles.GetMD5HashFromBytes(unpacked);
                    // The second hash covers the unpacked buffer, and a mismatch here also returns
                    // before any installed file is touched.
                    if (hash != stMd5.MD5Hash) return false;

                    if (unLoad.Length != 0)
                    {
                        // Переименование файлов на удаление
                        message("LodDeleteOlderFiles", "Удаление старых файлов ...", 1);
                        for (int i = 0; i < unLoad.Length; i++)
                        {
                            // Полное имя удаляемого файла
                            string fn = Application.StartupPath + (unLoad[i].FileDir != "" ? "\\" + unLoad[i].FileDir : "") + "\\" + unLoad[i].FileName;
                            // A name that resolves outside the install folder, such as FileDir
                            // "..\x", stops the update, and RestoreTmpFiles is called first.
                            if (!IsInStartupPath(fn))
                            {
                                MyFiles.RestoreTmpFiles(Application.StartupPath);
                                return false;
                            }
                            try
                            {
                                // Переименование файла (Добавление к имени символа #)
                                var fl = new FileInfo(fn);
                                // For example, StartupPath\bin\a.dll becomes
                                // StartupPath\bin\#a.dll; File.Move throws if that target already
                                // exists, which leads to the restore path.
                                File.Move(fn, fl.DirectoryName + "\\#" + fl.Name);
                                message("Rename {0} --> #{0} ...", fl.Name);
                            }
                            catch (Exception ex)
                            {
                                d.SendLogExept(ex);

                                // восстановление временных файлов
                                MyFiles.RestoreTmpFiles(Application.StartupPath);

                                return false;
                            }
                        }
                    }

                    // Запись файлов с буфера
                    message("LogFilesCompile", "Компиляция файлов ...", 1);
                    // len is the running offset into unpacked: files sit back to back in forLoad
                    // order, so lengths 100 and 250 occupy offsets 0–99 and 100–349.
                    long len = 0;
                    for (int i = 0; i < forLoad.Length; i++)
                    {
                        // Создание папки
                        string pt = Application.StartupPath + (forLoad[i].FileDir != "" ? "\\" + forLoad[i].FileDir : "");

                        // Полное имя загружаемого файла
                        string fn = pt + "\\" + forLoad[i].FileName;

                        // Both the folder and the full file name are checked, so a bad FileDir is
                        // caught even when FileName alone looks harmless.
                        if (!IsInStartupPath(pt) || !IsInStartupPath(fn))
                        {
                            MyFiles.RestoreTmpFiles(Application.StartupPath);
                            return false;
                        }

                        // Создание каталога
                        Directory.CreateDirectory(pt);


                        // запись файла
                        using (FileStream fstr = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            if (int.MaxValue < len) throw new Exception("int.MaxValue < len");
                            if (int.MaxValue < forLoad[i].FileLength) throw new Exception("int.MaxValue < forLoad[i].FileLength");
                            fstr.Write(unpacked, Convert.ToInt32(len), Convert.ToInt32(forLoad[i].FileLength));
                            // The stream is closed before GetMD5HashFromFile reopens the file, so
                            // the hash reads what was written.
                            fstr.Close();
                            // Проверка записываемого файла
                            var str = MyFiles.GetMD5HashFromFile(fn);
                            // On a mismatch the files already written stay in place;
                            // RestoreTmpFiles is called and the method returns false.
                            if (str != forLoad[i].MD5Hash)
                            {
                                MyFiles.RestoreTmpFiles(Application.StartupPath);
                                return false;
                            }
                            // The offset advances only after the file passes its hash check, so it
                            // always points at the next file's first byte.
                            len = len + forLoad[i].FileLength;
                        }

                        // Установка даты файла
                        FileInfo fl = new FileInfo(fn);
                        // All three timestamps are set to the FileDate sent by the server.
                        fl.CreationTime = forLoad[i].FileDate;
                        fl.LastAccessTime = forLoad[i].FileDate;
                        fl.LastWriteTime = forLoad[i].FileDate;

                    }    // конец цикла записи
                }

                message("LogFilesUpdateSuccess", "Обновление файлов успешно завершено", 2);
                // Returning true is the only case in which StartUpdate goes on to RestartProgramm.
                return true;
            }
            catch (Exception ex)
            {
                // Abort, not Close, is used because the channel may be faulted here.
                cf?.Abort();
                message("LogFilesUpdateFailed", "Обновление файлов потерпело неудачу ...", 1);
                d.SendLogExept(ex);
            }

            return false;
        }

        /// <summary>
        /// The default sink ignores every marker, text and level.
        /// </summary>
        private static void LogMessage(string marker, string messageDefault, int level = 1)
        {
        }

        private static bool IsInStartupPath(string path)
        {
            // A trailing separator is added to both sides, so C:\App matches itself but C:\AppOld
            // does not match C:\App\.
            var basePath = Path.GetFullPath(Application.StartupPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments before the comparison, so C:\App\bin\..\..\x
            // resolves to C:\x and is rejected.
            var fullPath = Path.GetFullPath(path + Path.DirectorySeparatorChar);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Процедура передачи сообщений отладчику
        /// </summary>
        public delegate void MessageDebug(string marker, string messageDefault, int level = 1);

        /// <summary>
        /// Holds the connection, client id, license end date and message sink that StartUpdate and
        /// UpdateStructData share.
        /// </summary>
        public class UpdateTelvoRa
        {
            private readonly Int64 _idKlient;
            /// <summary>
            /// Compared with the newest R_Down_Create date to decide whether the update license has
            /// run out.
            /// </summary>
            private readonly DateTime _endLicense;
            private readonly SqlConnect _connect;
            private readonly MessageDebug _MessageDisplay;

            public UpdateTelvoRa(SqlConnect connect, Int64 idKlient, DateTime endLicense, 
                MessageDebug message)
            {
                _idKlient = idKlient;
                _endLicense = endLicense;
                _connect = connect;
                if (message == null) message = LogMessage;
                _MessageDisplay = message;
            }

            /// <summary>
            /// Обновление файлов и базы
            /// </summary>
            public void StartUpdate(bool synStruct)
            {
                var d = new Dbg(synStruct);

                // With the debug flag set, a Yes/No prompt that defaults to No lets the user skip
                // the whole update.
                if (MySetCafe.JalnetixDebug)
                {
                    if (MessageBox.Show("Произвести обновление ?", "Warning",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                        return;
                }


                // The non-short-circuit | evaluates both checks; a false from Update.LastConnect()
                // or a noupdate.txt file blocks the update.
                if (!Update.LastConnect() | File.Exists(Application.StartupPath + "\\noupdate.txt"))
                {
                    _MessageDisplay("LogUpdateDisable", "Обновление запрещено !!!", 3);
                    return;
                }

                try
                {
                    var admLock = Update.GetAdminSetting("IdLock", "", _idKlient);
                    // Ids are matched between tildes, so "~12~" matches client 12 but not client
                    // 112 in "…~112~…".
                    if (admLock.IndexOf("~" + _idKlient + "~") != -1)
                    {
                        // When the client is listed in IdLock, the view is redefined to a single
                        // constant row and the throw then ends the update.
                        _connect.RunSql("ALTER VIEW [dbo].[R_Stol_Rab] AS SELECT 1 as Num");
                        throw new Exception("!!!!!!!!!!!!!! Вырублено !!!!!!!!!!!!! IdKlient = " + _idKlient);
                    }
                    var admUnLock = Update.GetAdminSetting("IdUnLock", "~~", _idKlient);
                    if (admUnLock.Trim() != "") Dbg.StatLog.Info("strUnLock.Trim() != empty [" + admUnLock.Trim() + "]");
                    // An empty IdUnLock lets every client through; otherwise the client's ~id~
                    // must appear in it. If the call yields its default "~~", that value is
                    // non-empty and holds no id, so the update is refused.
                    if (admUnLock.Trim() != "" & admUnLock.Trim().IndexOf("~" + _idKlient + "~") == -1)
                    {
                        throw new Exception(@"Обновление для " + _idKlient + " запрещено!" + admUnLock);
                    }
                    // A downloadAll value of 1 or more skips the license check below; a value that
                    // is not numeric throws into the catch.
                    var downloadAll = Convert.ToInt32(Update.GetAdminSetting("downloadAll", "0", _idKlient));
                    // Версия базы в инете для софта на который дано обновление
                    var dbVerInet = Convert.ToInt32(Update.GetAdminSetting("dbver_" + MySender.IdProg, "0", _idKlient));
                    // Asking for a structure update while the published version reads 0 stops the
                    // run.
                    if (dbVerInet == 0 & synStruct)
                    {
                        throw new Exception("Обновление не состоялось из-за отсутствия необходимости. Т.к. версия базы в инете почему то 0");
                    }


                    // The license has run out when _endLicense is earlier than the newest row's
                    // R_Down_Create date.
                    if (downloadAll < 1 && _endLicense < _connect.GetScalarDateTime("Select Top 1 R_Down_Create From R_Doc_Down Order By R_Down_Key Desc"))
                    {
                        throw new Exception("Закончилась лицензия на обновление !!!");
                    }
                    // Structure is updated only when requested and the local version is behind; a
                    // failed update returns before any files are touched.
                    if (synStruct & MySender.DBVer < dbVerInet)
                    {
                        // Обновление структуры данных
                        if (!UpdateStructData(dbVerInet)) return;
                        // Запись новой версии базы в реестр
                        _connect.RunSql(@"IF NOT EXISTS (SELECT * FROM Setting WHERE Stroka = 'DatabaseVersion') INSERT INTO dbo.Setting ( [Param] , Stroka ) VALUES  ( N'0' , 'DatabaseVersion'); UPDATE dbo.Setting SET [Param] = " +
                                        dbVerInet + " WHERE Stroka = 'DatabaseVersion'");
                        // The static version is raised after the Setting row is written, so later
                        // code in this process sees the new value.
                        MySender.DBVer = dbVerInet;
                    }

                    // Files are updated after the database, and a restart happens only when files
                    // were actually replaced.
                    if (!UpdateFileProg(_MessageDisplay)) return;

                    RestartProgramm(_MessageDisplay);
                }
                catch (Exception ex)
                {
                    // Lock, license, version and parse failures all end here as one logged failure
                    // at level 3.
                    d.SendLogExept(ex);
                    _MessageDisplay("LogUpdateFailed", "Обновление базы потерпело неудачу ...", 3);
                }
            }

            /// <summary>
            /// Загрузка обновленной структуры данных с сервера
            /// </summary>
            private bool UpdateStructData(int inetVer)
            {
                var d = new Dbg();
                _MessageDisplay("LogUpdateStructStart", "Начало загрузки обновления структуры базы данных ...", 1);
                try
                {
                    // The loop body runs at most once: it ends in break on a download failure, in
                    // return true, or in an exception.
                    while (true)
                    {

                    ScryptUpdate script;
                    byte[] scriptBytes;
                    var cf = Update.GetChannelWCF(60, 60, 60, 600);
                    TelvoRaUpdateContract server;
                    String scriptText;
                    bool updateForError;
                    string idUpdateForError;
                    try
                    {
                        _MessageDisplay("LogLoadSriptStart", "Найдено обновление базы. Загрузка скрипта ...", 1);
                        server = cf.CreateChannel();

                        server.TestConnected();
                        // The request carries the current DBVer, client id and program id.
                        script = server.GetScriptUpdateNew(new ParamInfo {Ver = MySender.DBVer, IdKlient = _idKlient, Prog = MySender.IdProg});

                        // Перекачка данных в буфер
                        MyCompress.ReadAllBytesFromStream(script.ByteStream, script.Len, out scriptBytes);

                        cf.Close();
                        _MessageDisplay("LogDownloadUpdateSuccess", "Обновления успешно загружены", 1);
                    }
                    catch (Exception ex)
                    {
                        d.AddTraceLine("Загрузка обновлений потерпело неудачу ...");
                        d.SendLogExept(ex);
                        cf.Close();
                        // Breaking out skips the script run and reaches the level-3 failure
                        // message and false.
                        break;  // выход в главное сообщение
                    }

                    scriptText = MyOther.GetString(scriptBytes);

                    _MessageDisplay("LogStartUpdateToLastVersion", "Начало преобразования до последней версии ...", 1);

                    // UpdateForError lets failed batches be skipped; an empty IdUpdateForError
                    // applies that to every client, otherwise only to ids listed between tildes.
                    updateForError = Convert.ToBoolean(Update.GetAdminSetting("UpdateForError", "False", _idKlient));
                    idUpdateForError = Update.GetAdminSetting("IdUpdateForError", "", _idKlient);

                    // One connection is passed to every RunSql call, and RunSql does not close a
                    // connection it was given, so BEGIN, all batches and COMMIT share it.
                    using (var cnn = _connect.CreateSQLConnection())
                    {
                        // Begin update
                        _connect.RunSql(@"BEGIN TRANSACTION", null, cnn);
                        // GO lines split the script only when each one stands alone between LF
                        // characters.
                        var batches = System.Text.RegularExpressions.Regex.Split(scriptText, "\nGO\n");

                        for (var i = 0; i < batches.Length; i++)
                        {
                            var batch = batches[i].Trim();
                            // After Trim, a batch such as "GO\nSELECT 1" becomes "SELECT 1", and a
                            // batch that is just "GO" is skipped below.
                            if (batch.Length > 3 && batch.Substring(0, 3) == "GO\n") batch = batch.Substring(3);
                            if (batch != "" && batch != "GO" && !_connect.RunSql(batch, null, cnn))
                            {
                                // Если выполнение с ошибкой запроса разрешено для конкретного заведения, то
                                if (updateForError & (idUpdateForError == "" | idUpdateForError.IndexOf("~" + _idKlient + "~") != -1)) continue;

                                // Иначе - откатить и выдать ошибку
                                _connect.RunSql(@"ROLLBACK TRANSACTION", null, cnn);

                                // The rollback has already been sent; the throw reaches the outer
                                // catch, so the method returns false.
                                throw new Exception(string.Format("Обновление базы потерпело неудачу на запросе /{0}/", batch));
                            }
                        }
                        _connect.RunSql(@"COMMIT TRANSACTION", null, cnn);
                    }

                    _MessageDisplay("LogUpdateStructDataSuccess", "Преобразование структуры бызы успешно завершено", 2);

                    return true;
                    }
                }
                catch (Exception ex)
                {
                    // An exception produces this level-1 message and then the level-3 one below; a
                    // break produces only the level-3 one.
                    _MessageDisplay("ErrDownloadUpdateError", "Загрузка обновлений потерпело неудачу ...", 1);
                    d.SendLogExept(ex);
                }

                _MessageDisplay("ErrDownloadUpdateError", "Загрузка обновлений потерпело неудачу ...", 3);
                return false;
            }

            /// <summary>
            /// Перезагрузка программы
            /// </summary>
            public static bool RestartProgramm(MessageDebug message)
            {
                var d = new Dbg();
                try
                {
                    message("LogPrepareForRestart", "Подготовка к перезагрузке...", 1);

                    bool createdNew;
                    // The mutex is created under MutexNameTmp and kept in
                    // CheckOneInstance.RestartMutex before the new copy starts.
                    CheckOneInstance.RestartMutex = new Mutex(false, CheckOneInstance.MutexNameTmp, out createdNew);
                    string str = Application.ExecutablePath;

                    if (File.Exists(str))
                    {
                        message("LogStartNewVersionProgramm", "Запуск обновленной версии программы...", 1);
                        var inf = new ProcessStartInfo(str) {CreateNoWindow = true, UseShellExecute = false, Arguments = "\"\\update\""};
                        if (MyComputer.IsAdmin(false)) inf.Verb = "runas";
                        var proc = Process.Start(inf);
                        // Polls until a mutex named MutexName exists, while DoEvents keeps this UI
                        // responsive.
                        while (!CheckOneInstance.IsInstExist(CheckOneInstance.MutexName))
                        {
                            // A new copy that has ended without taking its lock never will
                            if (proc.HasExited) throw new Exception("The new copy ended at its start, exit code " + proc.ExitCode);
                            Application.DoEvents();
                        }

                        message("LogShutdownProgram", "Завершение работы ...", 1);
                        // Exit is called only after the new copy has been seen.
                        Application.Exit();

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    d.AddTraceLine("Перезагрузка неудалась ...");
                    d.SendLogExept(ex);
                }

                // Reached after an exception or when the executable path no longer exists.
                message("LogRestartFailed", "Перезагрузка неудалась ...", 3);

                return false;
            }
        }
    }
