using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Lesenka;
using Xunit;

/// <summary>Controls that keep their values between windows: MyForm.StoredControl, and MyComboBox/MyListBox with their store on.</summary>
public class StoredControlTests
{
    /// <summary>
    /// A fresh name keeps these windows' stored values apart from every other run.
    /// </summary>
    private readonly string _name = "Stored" + Guid.NewGuid().ToString("N");
    private int _boxes;

    /// <summary>A window of these controls, shown and restored as StoredControl does it; each message box it shows is counted and closed.</summary>
    private Form Open(params Control[] controls)
    {
        var form = new Form { Name = _name };
        form.Controls.AddRange(controls);
        form.Show();
        // The timer ticks on this thread while StoredControl shows a modal box, closing each box
        // and counting it.
        using (var answer = new Timer { Interval = 100 })
        {
            answer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => { _boxes++; f.Close(); });
            answer.Start();
            // The constructor restores the stored values; the timer is disposed once it returns.
            new MyForm.StoredControl(form, controls);
        }
        return form;
    }

    [Fact]
    public void AListOrComboWithNothingSelectedLetsTheControlsAfterItBeSaved()
    {
        // Saved as new entries first, then over them.
        foreach (var text in new[] { "first", "second" })
        {
            var list = new ListBox { Name = "list", Items = { "a", "b" } };
            using (var form = Open(list, new ComboBox { Name = "combo" }, new TextBox { Name = "text" }))
            {
                // Nothing selected in the list must not keep the text box after it from being
                // saved.
                list.SelectedIndex = -1;
                form.Controls["text"].Text = text;
                form.Close();
            }
            // A window of the same name reads back the saved text.
            using (var form = Open(new TextBox { Name = "text" }))
                Assert.Equal(text, form.Controls["text"].Text);
        }
    }

    [Fact]
    public void AListOrComboOfTextItemsOpeningWithNothingSelectedGetsItsItemBack()
    {
        var list = new ListBox { Name = "list", Items = { "a", "b", "c" } };
        var combo = new ComboBox { Name = "combo", Items = { "a", "b", "c" } };
        using (var form = Open(list, combo))
        {
            list.SelectedItem = "b";
            combo.SelectedItem = "c";
            form.Close();
        }
        list = new ListBox { Name = "list", Items = { "a", "b", "c" } };
        combo = new ComboBox { Name = "combo", Items = { "a", "b", "c" } };
        // Both selections come back without any message box.
        using (Open(list, combo))
            Assert.Equal(("b", "c", 0), ((string)list.SelectedItem, (string)combo.SelectedItem, _boxes));
    }

    [Fact]
    public void AComboOrListKeyedByTextOpensWithItsStoreOn()
    {
        DataTable Coins()
        {
            var table = new DataTable();
            table.Columns.Add("Code");
            table.Columns.Add("Name");
            table.Rows.Add("BTC", "Bitcoin");
            table.Rows.Add("USDT", "Tether");
            return table;
        }
        var combo = new MyComboBox { Name = "coin" };
        var list = new MyListBox { Name = "coins" };
        using (var form = new Form { Name = "StoredControlTests", Controls = { combo, list } })
        {
            form.Show();
            // With its store on, each control opens on the first row, BTC.
            combo.SetSource(Coins(), true);
            list.SetSource(Coins(), true);
            Assert.Equal(("BTC", "BTC"), ((string)combo.SelectedValue, (string)list.SelectedValue));
            form.Close();
        }
    }
}
