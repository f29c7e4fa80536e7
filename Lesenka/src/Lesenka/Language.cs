/*
 * Switches the thread culture and keeps the chosen culture name in Language.txt beside the
 * executable. At startup, StartLocalisation records the system culture in LanguageSys.txt, then
 * applies the first line of Language.txt if that file exists. SetComboBox binds a combo box to
 * five cultures. With storing on, it applies and saves every selection and restores the saved one
 * first. Both paths go through SetCurrentCulture, which raises ChangeLocalisation.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Lesenka
{
    public class Language
    {
        public static event EventHandler ChangeLocalisation;

        /// <summary>
        /// Compares against CurrentCulture only, and a match sets nothing and raises no event. An
        /// unknown or null name throws from GetCultureInfo before either culture is changed.
        /// </summary>
        public static void SetCurrentCulture(string lng)
        {
            if (lng == CultureInfo.CurrentCulture.Name) return;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(lng);
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(lng);
            // Raised with a null sender and empty args.
            ChangeLocalisation?.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// Переназначить язык на основании файла
        /// </summary>
        public static void StartLocalisation()
        {
            try
            {
                //записываем язык текущей системы
                SetComboBox.CreateFile("LanguageSys.txt", CultureInfo.CurrentCulture.Name);
                Dbg.StatLog.Info("В системе язык " + CultureInfo.CurrentCulture.Name);

                string fileLanguage = Application.StartupPath + "\\Language.txt";
                if (File.Exists(fileLanguage))
                {
                    // An empty file gives a null name, and a non-culture name throws. Both are
                    // swallowed here, so the system culture stays in place.
                    try
                    {
                        string cultureName;
                        using (StreamReader sr = new StreamReader(fileLanguage, true))
                        {
                            cultureName = sr.ReadLine();
                        }
                        Dbg.StatLog.Info("Начало установки языка " + cultureName);
                        SetCurrentCulture(cultureName);
                        Dbg.StatLog.Info("Результат установки - язык " + CultureInfo.CurrentCulture.Name);
                    }
                    catch (Exception e)
                    {
                        //ignored
                    }
                }
                else
                {
                    Dbg.StatLog.Info("Нет настроек переназначения языка! " + CultureInfo.CurrentCulture.Name);
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }


        public class SetComboBox
        {
            public SetComboBox(ComboBox cmb, bool storeFile)
            {
                cmb.DataSource = new[]
                {
                    CultureInfo.GetCultureInfo("ru-RU"), CultureInfo.GetCultureInfo("uk-UA"),
                    CultureInfo.GetCultureInfo("en-Us"), CultureInfo.GetCultureInfo("es-ES"),
                    CultureInfo.GetCultureInfo("it-IT")
                };
                cmb.DisplayMember = "NativeName";
                cmb.ValueMember = "Name";

                // Without storeFile the combo is only bound. There is no handler, no restore and
                // no fallback selection.
                if (!storeFile) return;
                //Если стоит отметка хранить язык
                cmb.SelectedValueChanged += (snd, arg) =>
                {
                    SetCurrentCulture(cmb.SelectedValue.ToString());
                    CreateFile("Language.txt", cmb.SelectedValue.ToString());
                };
                //извлечение значения источника
                try
                {
                    // The handler is already attached here, so setting SelectedValue from the file
                    // applies that culture and rewrites the file with the same name.
                    string fileLanguage = Application.StartupPath + "\\Language.txt";
                    if (File.Exists(fileLanguage))
                    {
                        string cultureName;
                        using (StreamReader sr = new StreamReader(fileLanguage, true))
                        {
                            //извлечен язык
                            cultureName = sr.ReadLine();
                            //переназначение значения источника по записям в файле языка
                            cmb.SelectedValue = cultureName;
                        }
                    }
                }
                catch (Exception e)
                {
                    //ignored
                }

                // Falls back to the first entry, ru-RU, when no item ended up selected.
                if (cmb.SelectedIndex == -1) cmb.SelectedIndex = 0;
            }

            /// <summary>
            /// The file is deleted first so the appending writer leaves just this one line.
            /// File.Delete does nothing when the file is missing.
            /// </summary>
            public static void CreateFile(string nameFile, string text)
            {
                string fileName = Application.StartupPath + "\\" + nameFile;
                File.Delete(fileName);
                using (StreamWriter st = new StreamWriter(fileName, true))
                {
                    st.WriteLine(text);
                }
            }
        }
    }
}
