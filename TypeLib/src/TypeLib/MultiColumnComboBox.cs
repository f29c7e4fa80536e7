/*
 * Draws each DataRowView item of the drop-down as a row of fixed-width columns, one per field, and
 * widens the drop-down so they fit; the edit part and any other item are drawn as the single text
 * the combo box would show.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TypeLib
{
    /// <summary>
    /// A combo box whose drop-down list shows every column of its rows (DataRowView items) side by
    /// side; the edit part shows the DisplayMember as usual.
    /// </summary>
    public class MultiColumnComboBox : ComboBox
    {
        private const int ColumnWidth = 120;

        public MultiColumnComboBox()
        {
            // Owner drawing is what makes OnDrawItem run for every item.
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void OnDropDown(EventArgs e)
        {
            // The width comes from the first item only: with 5 fields, 5 × 120 = 600 pixels, and
            // never narrower than the box itself.
            if (Items.Count > 0 && Items[0] is DataRowView row)
                DropDownWidth = Math.Max(Width, row.Row.ItemArray.Length * ColumnWidth);
            base.OnDropDown(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                var item = Items[e.Index];
                // The ComboBoxEdit state marks the edit part, which keeps the one DisplayMember
                // text across its whole width.
                var texts = item is DataRowView row && (e.State & DrawItemState.ComboBoxEdit) == 0
                    ? row.Row.ItemArray.Select(Convert.ToString).ToArray()
                    : new[] { GetItemText(item) };
                int width = texts.Length == 1 ? e.Bounds.Width : ColumnWidth;
                for (int i = 0; i < texts.Length; i++)
                    TextRenderer.DrawText(e.Graphics, texts[i], e.Font,
                        new Rectangle(e.Bounds.X + i * width, e.Bounds.Y, width, e.Bounds.Height), e.ForeColor,
                        TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
