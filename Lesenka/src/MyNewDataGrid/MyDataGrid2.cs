using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

namespace MyNewDataGrid
{
    /// <summary>
    /// MyDataGrid2 - расширение MyDataGrid1, которое подписывается на общие события RefreshDGV.
    /// При событии RefreshAll таблица перезагружает данные методом DgvLoadDataFromBase, если текст её запроса
    /// содержит одну из переданных строк. Если имя таблицы есть среди переданных, используется переданный ключ настроек.
    /// Если форма с таблицей невидима, загрузка откладывается до того, как форма снова станет видимой.
    /// </summary>
    public class MyDataGrid2 : MyDataGrid1
    {
        /// <summary>
        /// Form found by DgvStart. Its visibility decides whether a reload runs now or waits.
        /// </summary>
        public Form FormDGV;
        /// <summary>
        /// _flReload and _reloadSetKey hold one pending reload while the form is hidden. A later
        /// request overwrites the key of an earlier one.
        /// </summary>
        private bool _flReload;
        private string _reloadSetKey;
        public void DgvStart()
        {
            DgvStart("0");
        }
        public void DgvStart(string setKey )
        {
            // FindForm returns null until the control sits on a form, so DgvStart must run after
            // that or the next line throws.
            FormDGV = this.FindForm();
            FormDGV.VisibleChanged += FrmVisibleChanged;
            FormDGV.Closing += FormDGVClosing;
            // Each call adds the handlers again, so calling DgvStart twice reloads twice per
            // broadcast. Only closing the form removes them.
            RefreshDGV.RefreshAll += MyRefreshAll;
            RefreshDGV.RefreshAllColor += RefreshDGVRefreshAllColor;
            base.DgvStart(setKey);
        }

        private void RefreshDGVRefreshAllColor(object sender, EventArgs e)
        {
            ChangeGlobalSetting();
        }

        private void FormDGVClosing(object sender, CancelEventArgs e)
        {
            // Unsubscribing on close keeps later broadcasts from reaching a grid whose form is
            // gone.
            RefreshDGV.RefreshAll -= MyRefreshAll;
             RefreshDGV.RefreshAllColor -= RefreshDGVRefreshAllColor;
        }


        private void MyRefreshAll(object sender, RefreshDGV.MyArgs e)
        {
            DgvRefresh(e.FindStr, e.ControlSetKey, e.Key);
        }

        private void DgvRefresh(IEnumerable<string> findStr, IEnumerable<string> controlSetKey, string key)
        {
            // With no adapter there is no query text to match, so the broadcast is ignored.
            if (OleDa == null) return;
            bool queryMatches = false;
            if (findStr != null)
                foreach (var s in findStr)
                    if (OleDa.SelectCommand.CommandText.IndexOf(s) >= 0)
                    {
                        // One substring of the query text is enough. A null or empty findStr never
                        // reloads.
                        queryMatches = true;
                        break;
                    }

            if (queryMatches)
            {
                bool gridListed = false;
                if (controlSetKey != null)
                    foreach (var s in controlSetKey)
                        if (s == NameDataGrid)
                        {
                            gridListed = true;
                            break;
                        }

                // The sender's key applies only when this grid's name is listed. Otherwise "0" is
                // used, the same key as DgvStart().
                _reloadSetKey = gridListed ? key : "0";
                if (!FormDGV.Visible) _flReload = true;
                else
                {
                    _flReload = false;
                    DgvLoadDataFromBase(_reloadSetKey);
                }
            }

        }

        private void FrmVisibleChanged(object sender, EventArgs e)
        {
            // If the form is visible, DgvLoadDataFromBase clears _flReload, so the reload runs
            // once per pending request.
            if (_flReload & FormDGV.Visible) DgvLoadDataFromBase(_reloadSetKey);
        }

        /// <summary>
        /// Загрузка данных в DGV
        /// </summary>
        /// <param name="setKey">Выбор настроек</param>
        public void DgvLoadDataFromBase(string setKey)
        {
            // Direct callers are deferred the same way, and their key replaces any key stored by a
            // pending refresh.
            if (!FormDGV.Visible)
            {
                _flReload = true;
                _reloadSetKey = setKey;
                return;
            }
            _flReload = false;
            base.DgvLoadDataFromBase(setKey);
        }
    }
    /// <summary>
    /// Может технически и не надо. Но для сортировки полей в конструкторе
    /// </summary>
    public class myNewDataGrid : MyDataGrid2
    {
    }

}
