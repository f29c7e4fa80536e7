using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using JalnetixControls;
using TypeLib;
using ServiceTelvoRa = TypeLib.ServiceTelvoRa;
using Dbg = Lesenka.Dbg;

namespace Lesenka {
// ReSharper disable once InconsistentNaming
static class Program {

    /// <summary>
    /// Compared case-insensitively with the running file's name.
    /// </summary>
    public const string ExeName = "Lesenka.exe";

    /// <summary>
    /// Set only on the update path, so MessageDisplay is usable only after GetLabelUpdate.
    /// </summary>
    private static LabelTimer _label;

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
        static void Main(string[] args) {

        Language.StartLocalisation();
        // Marks the exception observed and returns true for every inner one, so nothing is
        // rethrown; each is logged with type, message and stack trace.
        TaskScheduler.UnobservedTaskException +=
                (sender, eventArgs) => {
                    eventArgs.SetObserved();
                    eventArgs.Exception.Handle(ex => {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        sb.AppendLine($"!!!!! Exception type:{ex.GetType()}");
                        sb.AppendLine($"Exception message:{ex.Message}");
                        sb.AppendLine($"Exception StackTrace:{ex.StackTrace}");
                        Dbg.StatLog.Error(sb.ToString());
                        return true;
                        });
                    // Returning true indicates "Yes, the exception is handled"
                    // Returning false indicates "No, the exception is not handled; keep propagating it to the caller"
                };

        // Adds the "DLL" subfolder to assembly probing so libraries placed there can load.
        AppDomain.CurrentDomain.AppendPrivatePath("DLL");
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        MySender.SetIDProg(52);

        bool update = false;
        for(int i=0;i<args.Length;i++)
            {
            if(args[i]=="\\update")
                {
                update = true;
                break;
                }
            }

        // The non-short-circuit | means the instance check always runs, even in update mode.
        if (!CheckOneInstance.IsInstanceExist(true) | update)
            {
            if(!update)
                {
                // If started under another file name, the executable renames itself, asks for a
                // restart and exits.
                string exeName = new FileInfo(Application.ExecutablePath).Name;
                if(exeName.ToUpper()!=ExeName.ToUpper())
                    {
                    File.Move(Application.ExecutablePath, Application.StartupPath+"\\Lesenka.exe");
                    System.Threading.Thread.Sleep(500);
                    MyMess.ShowMessage("Check name. Please restart the program!",15,"");
                    Application.Exit();
                    return;
                    }
                }

            int n = 0;
            if(update)
                {
                // Waits up to 20 × 500 ms = 10 s for the instance holding the temporary mutex to
                // exit, pumping messages meanwhile.
                while (CheckOneInstance.IsInstExist(CheckOneInstance.MutexNameTmp) & n<20)
                    {
                    System.Threading.Thread.Sleep(500);
                    Application.DoEvents();
                    n++;
                    }
                }
            else
                {
                // The update is skipped only in debug mode when the user answers No.
                if (!ServiceTelvoRa.MySetCafe.JalnetixDebug || MessageBox.Show("Start update ???", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                    Dbg.StatLog.Debug("Update Start !!!");
                    StartUpdate start = new StartUpdate();
                    _label = start.GetLabelUpdate();
                    start.Show();
                    // When files were replaced, the program restarts and this run ends; otherwise
                    // the splash closes and startup continues.
                    if (UpdateLib.UpdateFileProg(MessageDisplay))
                        {
                        Dbg.StatLog.Debug("Files update ... Restart ...");
                        UpdateLib.UpdateTelvoRa.RestartProgramm(MessageDisplay);

                        return;
                        }
                    start.Close();
                    }
                }

            MyFiles.DeleteTmpFiles(Application.StartupPath, false);

            string publicSetting = "";
            // If an older Key.xml holds a non-empty encrypted API key, its secret is kept as the
            // private key, the key file is deleted, and the loop repeats so the user enters the
            // key again. Otherwise the existing key file is accepted.
            while (true) //цикл для замены ключа
                {
                string strKey = Application.StartupPath + "\\Key\\key.reg";
                if (File.Exists(strKey))
                    {
                    string strKeyOld = Application.StartupPath + "\\Key.xml";
                    if (File.Exists(strKeyOld))
                        {
                        // Every "SettingKey" text is renamed so the XML reads as SettingKeyOld.
                        string xmlOld = File.ReadAllText(strKeyOld).Replace("SettingKey", "SettingKeyOld");
                        SettingKeyOld keyOld = MyXml.XmlToObject<SettingKeyOld>(xmlOld);
                        if (keyOld.YOURAPIKEYCrypt != "")
                            {
                            publicSetting = keyOld.YOURSECRETCrypt;
                            File.Delete(strKey);
                            continue;
                            }
                        }
                    break;
                    }
                else
                    {
                    string key = "0";
                    DialogResult res;
                    res = MyInput.InputBox("Внимание!!!", "Введите ключ (10 цыфр)", ref key, null);
                    // Cancelling the key prompt ends the program.
                    if (res == DialogResult.Cancel) return;
                    try
                        {
                        // A non-numeric key throws here, and any failure below lands in the same
                        // catch and exits.
                        long key1 = Convert.ToInt64(key);

                        ServiceTelvoRa.GetParam<Responce> rp = new ServiceTelvoRa.GetParam<Responce>("http://server.example:5123/XComBot/", "GetBot/" + key1);
                        if (!rp.DownloadOk)
                            {
                            MessageBox.Show(rp.Error);
                            return;
                            }
                        // Code -1 means CodeDescr holds an error text; otherwise it holds the
                        // settings XML.
                        if (rp.Data.Code == -1)
                            {
                            MessageBox.Show(rp.Data.CodeDescr);
                            return;
                            }
                        Directory.CreateDirectory(Application.StartupPath + "\\Key");
                        // The file is written before the XML is parsed, so it stays even if a
                        // later step throws.
                        File.WriteAllText(strKey, rp.Data.CodeDescr);

                        SerializableDictionary<string, string>
                            sd = MyXml.XmlToObject<SerializableDictionary<string, string>>(rp.Data.CodeDescr);
                        MyProg.SettingKey.Load(null);
                        using (RSAEncryption rsaEnc = new RSAEncryption())
                            {
                            rsaEnc.LoadPublicFromXml(sd["Key_Public"]);
                            MyProg.SettingKey.Data.Key_Public = sd["Key_Public"];

                            // For "keyCrypt…" entries, the rest of the name after the 8-character
                            // prefix labels the prompt. A non-empty value stores the encrypted key
                            // with a private key, taken from the old file for the first entry or
                            // else asked for. An empty value clears both fields. Only the two
                            // recognised suffixes are stored.
                            foreach (var d in sd)
                                {
//Sample{"keyBinance","keyCryptBinance","keyHitBtc","keyCryptHitBtc","keyOrg");
                                if (d.Key.StartsWith("keyCrypt"))
                                    {
                                    if (d.Value != "")
                                        {
                                        if (publicSetting == "")
                                            {
                                            res = MyInput.InputBox("Внимание!!!", "Введите закрытый ключ для " + d.Key.Substring(8), ref publicSetting, null);
                                            if (res == DialogResult.Cancel) return;
                                            }

                                        if (d.Key.ToUpper().EndsWith("BINANCE"))
                                            {
                                            MyProg.SettingKey.Data.keyApiCryptRSABinance = d.Value;
                                            MyProg.SettingKey.Data.YOURSECRETCrypt_Binance = publicSetting;;
                                            }
                                        else if (d.Key.ToUpper().EndsWith("HITBTC"))
                                            {
                                            MyProg.SettingKey.Data.keyApiCryptRSAHitBtc = d.Value;
                                            MyProg.SettingKey.Data.YOURSECRETCrypt_HitBtc = publicSetting;
                                            }

                                        // Reset so each following entry prompts for its own
                                        // private key.
                                        publicSetting = "";
                                        }
                                    else
                                        {
                                        if (d.Key.ToUpper().EndsWith("BINANCE"))
                                            {
                                            MyProg.SettingKey.Data.keyApiCryptRSABinance = "";
                                            MyProg.SettingKey.Data.YOURSECRETCrypt_Binance = "";
                                            }
                                        else if (d.Key.ToUpper().EndsWith("HITBTC"))
                                            {
                                            MyProg.SettingKey.Data.keyApiCryptRSAHitBtc = "";
                                            MyProg.SettingKey.Data.YOURSECRETCrypt_HitBtc = "";
                                            }
                                        }
                                    }
                                }
                            }

                        MyProg.SettingKey.Data.myId = key1;

                        // A missing "keyOrg" entry throws and ends in the catch.
                        MyProg.SettingKey.Data.keyOrg = Convert.ToInt32(sd["keyOrg"]);
                        MyProg.SettingKey.Store("");
                        }
                    catch (Exception )
                        {
                        MessageBox.Show("Некорректное значение ключа");
                        return;
                        }
                    }
                break;
                }

            // Created from the arguments before the main form so the catch below can log through
            // it.
            Dbg dbg = new  Dbg(args);
            try
                {
                Application.Run(new Frm_main());
                }
            catch (Exception exp)
                {
                // Breaks into an attached debugger first, then logs the exception.
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                dbg.SendLogExept(exp);
                }
            }
        else
            {
            MessageBox.Show("Данная программа уже запущена", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
            }
        }
    /// <summary>
    /// Level 1 shows green with 0, levels 2 and 3 show blue or red with 5, and any other level
    /// shows nothing.
    /// </summary>
    private static void MessageDisplay(string marker, string messageDefault, int level = 1)
        {
        switch (level)
            {
            case 1:
                _label.Show(messageDefault + " XXX", 0, Color.Green);
                break;
            case 2:
                _label.Show(messageDefault + " XXX", 5, Color.Blue);
                break;
            case 3:
                _label.Show(messageDefault + " XXX", 5, Color.Red);
                break;

            default:

                break;
            }
        }
    }
}
