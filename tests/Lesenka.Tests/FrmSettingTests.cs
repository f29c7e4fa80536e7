using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Lesenka;
using TypeLib;
using Xunit;

public class FrmSettingTests
{
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

    [Fact]
    public void ASavedSecretIsReadBackDecryptedFromTheKeyFile()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        var setting = new MySetting<SettingKey>(file);
        using (var form = new FrmSetting(null, setting))
        {
            form.Show();
            Find<TextBox>(form, "secretBinance").Text = "binance-secret";
            Find<Button>(form, "btn_Store").PerformClick();
        }
        var read = new MySetting<SettingKey>(file);
        read.Load();
        Assert.Equal("binance-secret", read.Data.YOURSECRETCrypt_Binance);
        Assert.NotEqual("binance-secret", read.Data.YOURSECRET_Binance);
        Assert.Equal("", read.Data.YOURSECRETCrypt_HitBtc);
        File.Delete(file);
    }

    [Fact]
    public void ChoosingALanguageAppliesItAndWritesLanguageTxtButOpeningDoesNot()
    {
        var file = Path.Combine(Application.StartupPath, "Language.txt");
        File.Delete(file);
        try
        {
            using (var form = new FrmSetting(null, new MySetting<SettingKey>(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"))))
            {
                form.Show();
                Assert.False(File.Exists(file));
                Find<ComboBox>(form, "cmbLanguage").SelectedValue = "en-US";
                form.Close();
            }
            Assert.Equal("en-US", File.ReadAllText(file).Trim());
            Assert.Equal("en-US", Thread.CurrentThread.CurrentUICulture.Name);
        }
        finally
        {
            File.Delete(file);
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
        }
    }
}
