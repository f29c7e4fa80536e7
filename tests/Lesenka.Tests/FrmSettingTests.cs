/*
 * Tests drive the settings window FrmSetting through its named controls. Each test binds the
 * window to a MySetting<SettingKey> on a fresh temp XML path, acts on the window, then checks what
 * reached disk or the thread culture. Language.txt and the culture are process-wide, so the
 * language test restores both in its finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Lesenka;
using TypeLib;
using Xunit;

public class FrmSettingTests
{
    /// <summary>
    /// Controls.Find searches every nested container and the first match is taken; a renamed
    /// control throws IndexOutOfRangeException instead of passing silently.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

    [Fact]
    public void ASavedSecretIsReadBackDecryptedFromTheKeyFile()
    {
        // A GUID file name keeps tests from sharing or inheriting a stored setting.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        var setting = new MySetting<SettingKey>(file);
        using (var form = new FrmSetting(null, setting))
        {
            // Show raises the form's Load, so whatever it fills in is done before the text is
            // typed.
            form.Show();
            Find<TextBox>(form, "secretBinance").Text = "binance-secret";
            // Clicking btn_Store is what writes the file; the form is disposed right after, so the
            // read below sees only what was persisted.
            Find<Button>(form, "btn_Store").PerformClick();
        }
        // A second MySetting on the same path proves the value came from the file, not from the
        // first instance's memory.
        var read = new MySetting<SettingKey>(file);
        read.Load();
        Assert.Equal("binance-secret", read.Data.YOURSECRETCrypt_Binance);
        // The raw field must differ from the typed text, while the Crypt-named property above
        // returns the plain text.
        Assert.NotEqual("binance-secret", read.Data.YOURSECRET_Binance);
        // A secret that was never entered reads back as an empty string, not null.
        Assert.Equal("", read.Data.YOURSECRETCrypt_HitBtc);
        File.Delete(file);
    }

    [Fact]
    public void OpeningTheSettingsAgainWhileTheyAreOpenShowsBackTheWindowItHid()
    {
        var setting = new MySetting<SettingKey>(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
        using (var parent = new Form())
        using (var open = new FrmSetting(null, setting))
        using (var answer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            parent.Show();
            open.Show();
            // The second window is built on the same setting and owned by parent, which is the
            // window the duplicate check hides and shows back.
            var again = new FrmSetting(parent, setting);
            // "Данная форма уже открыта" is answered.
            answer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
            // A WinForms timer ticks through the message loop that ShowMy's modal prompt runs, so
            // it can close the prompt; without it ShowMy would block the test.
            answer.Start();
            MyForm.ShowMy(again, false);
            // The duplicate is disposed instead of shown, and the parent is visible again.
            Assert.True(again.IsDisposed);
            Assert.True(parent.Visible);
        }
    }

    [Fact]
    public void ChoosingALanguageAppliesItAndWritesLanguageTxtButOpeningDoesNot()
    {
        // Language.txt lives beside the exe, so it is deleted before and after to keep runs
        // independent.
        var file = Path.Combine(Application.StartupPath, "Language.txt");
        File.Delete(file);
        try
        {
            using (var form = new FrmSetting(null, new MySetting<SettingKey>(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"))))
            {
                form.Show();
                // Opening alone, including any selection the combo gets while it loads, must not
                // write the file.
                Assert.False(File.Exists(file));
                // Setting SelectedValue raises the same change handling as a user's pick.
                Find<ComboBox>(form, "cmbLanguage").SelectedValue = "en-US";
                form.Close();
            }
            Assert.Equal("en-US", File.ReadAllText(file).Trim());
            Assert.Equal("en-US", Thread.CurrentThread.CurrentUICulture.Name);
        }
        finally
        {
            File.Delete(file);
            // Both cultures go back to ru-RU, because other tests format decimals with a comma,
            // such as "0,01".
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
        }
    }
}
