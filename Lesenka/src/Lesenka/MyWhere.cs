/*
 * Builds a SQL WHERE clause and its SqlParameter array from two named lists. SqlWhere holds fixed
 * fragments with preset parameters and is maintained by AddWhere. CtrlWhere holds fragments whose
 * parameter values are read live from WinForms controls and is maintained by AddWhereCtrl. In both
 * lists, adding under an existing name replaces that entry and deleting removes it; either change
 * raises AddOrDelWhere. Control entries subscribe to their control's change event so edits raise
 * ChangeWhere. CurrentKeyAll joins the current control values into one string that changes when
 * any of them changes. CreateWhereAndParameters joins the fixed fragments first, then the control
 * fragments, with " And ".
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Lesenka {
public class MyWhere{

    #region StructWhere with Controls
    public struct StructCtrl{
        public object Ctrl;
        public string ParameterName;
        public string FildDefVal;
        /// <summary>
        /// StrType selects the SqlDbType in CreateWhereAndParameters and the null substitute in
        /// GetValueFromControl.
        /// </summary>
        public string StrType; // System.String, System.Boolean, System.Int32, System.DateTime
    }
    /// <summary>
    /// Null while empty, and reallocated on every add of a new name or delete.
    /// </summary>
    public StructWhere[] CtrlWhere = null;
    /// <summary>
    /// AddWhere is the SQL fragment, WhereName the lookup key, and Ctrl the controls whose values
    /// fill the fragment's parameters.
    /// </summary>
    public struct StructWhere
        {
        public string AddWhere;
        public string WhereName;
        public StructCtrl[] Ctrl;
        }
    public event System.EventHandler<System.EventArgs> ChangeWhere;
    public event System.EventHandler<System.EventArgs> AddOrDelWhere;
    /// <summary>
    /// Each value is prefixed with "~": a TextBox holding "abc" and a checked CheckBox give
    /// "~abc~True". No entries give "".
    /// </summary>
    public string CurrentKeyAll()
        {
        string key = "";
        if(CtrlWhere != null)
            {
            foreach (StructWhere t in CtrlWhere)
                {
                foreach (StructCtrl t1 in t.Ctrl)
                    {
                    key += "~" + GetValueFromControl(t1);
                    }
                }
            }
        return key;
        }
    #region GetStructWhere

    /// <summary>
    /// Parallel arrays indexed by ctrl, so parameterName and strType must be at least as long as
    /// ctrl. fildDefVal may be null, and an empty entry leaves FildDefVal null.
    /// </summary>
    public static StructCtrl[] CreateWhereCtrlSub(object[] ctrl, string[] parameterName, string[] fildDefVal, string[] strType)
        {
        var par = new StructCtrl[ctrl.Length];
        for (int i = 0; i < ctrl.Length; i++)
            {
            par[i].Ctrl = ctrl[i];
            par[i].ParameterName = parameterName[i];
            if (fildDefVal!=null && fildDefVal[i]!="") par[i].FildDefVal = fildDefVal[i];
            par[i].StrType = strType[i];
            }
        return par;
        }
    #endregion
    #endregion
    #region WhereSql
    /// <summary>
    /// A fixed fragment together with the parameters it needs.
    /// </summary>
    public struct WhereSql
        {
        public string WhereName;
        public string Where;
        public SqlParameter[] SqlPar ;
        }
    public WhereSql[] SqlWhere = null;
    #endregion
    

    /// <summary>
    /// strWhere is "" and par is null when nothing applies. Control fragments get a leading space,
    /// so when the first fragment is a control one the clause starts with " ".
    /// </summary>
    public void CreateWhereAndParameters(out string strWhere, out SqlParameter[] par)
        {
        strWhere = "";
        par = null;
        List<SqlParameter> parameters=new List<SqlParameter>();    
        if (SqlWhere != null)
            {
            foreach (WhereSql t in SqlWhere)
                {
                strWhere += (strWhere == "" ? "" : " And ") + t.Where;
                if(t.SqlPar!=null)
                    {
                    foreach (SqlParameter t1 in t.SqlPar)
                        {
                        // A fresh copy is made because an SqlParameter can belong to only one
                        // SqlParameterCollection at a time, so the stored one could not be reused
                        // across commands.
                        var sqlPar = new SqlParameter
                            {
                            ParameterName = t1.ParameterName,
                            SqlDbType = t1.SqlDbType,
                            Value = t1.Value
                            };
                        parameters.Add(sqlPar);
                        }
                    } 
                }
            }
        if(CtrlWhere != null)
            {
            foreach (StructWhere t in CtrlWhere)
                {
                strWhere += (strWhere == "" ? "" : " And") + " " + t.AddWhere;
                for (int t1 = 0; t1 < t.Ctrl.Length; t1++)
                    {
                    var parameter = new SqlParameter { ParameterName = t.Ctrl[t1].ParameterName };
                    // Any other type string, such as System.Double, leaves SqlDbType unset, so it
                    // is inferred from the value.
                    switch (t.Ctrl[t1].StrType)
                        {
                        case"System.Int32": parameter.SqlDbType = System.Data.SqlDbType.Int;
                            break;
                        case "System.String":parameter.SqlDbType = System.Data.SqlDbType.NVarChar;
                            break;
                        case "System.Decimal":parameter.SqlDbType = System.Data.SqlDbType.Decimal;
                            break;
                        case "System.DateTime":parameter.SqlDbType = System.Data.SqlDbType.DateTime;
                            break;
                        case "System.Boolean":parameter.SqlDbType = System.Data.SqlDbType.Bit;
                            break;
                        }
                    // The value is read at call time, so each call reflects the control's current
                    // state.
                    parameter.Value = GetValueFromControl(t.Ctrl[t1]);
                    parameters.Add(parameter);
                    }
                
                }
            }
        if(parameters.Count>0)
            {
            par=new SqlParameter[parameters.Count];
            for(int i=0; i<parameters.Count; i++)
                {
                par[i]=parameters[i];
                }

            }
        }
    /// <summary>
    /// Добавить Where связанный с Controls
    /// </summary>
    /// <param name="addwhere"> Добавляем в Where c And</param>
    /// <param name="ctrl"> Controls массив</param>
    /// <param name="addORdel">Add - true; Del - false</param>
    public void AddWhereCtrl(string addwhere, StructCtrl[] ctrl,bool addORdel)
        {
        // Without an explicit name, the fragment text itself is the key.
        this.AddWhereCtrl(addwhere,ctrl,addORdel,addwhere);
        }
    /// <summary>
    /// Добавить Where связанный с Controls
    /// </summary>
    /// <param name="addwhere"> Добавляем в Where c And</param>
    /// <param name="ctrl"> Controls массив</param>
    /// <param name="addORdel">Add - true; Del - false</param>
    /// <param name="whereName"> Уникальное Name</param>
    public void AddWhereCtrl(string addwhere, StructCtrl[] ctrl, bool addORdel, string whereName)
        {
        if(addORdel)
            {
            bool replace = false;
            if (CtrlWhere == null)
                CtrlWhere = new StructWhere[1];
            else
                {
                // A one-larger copy is built on every add but adopted only when no entry matched.
                StructWhere[] ctrlWhere = new StructWhere[CtrlWhere.Length + 1];
                for (int i = 0; i < CtrlWhere.Length; i++)
                    {
                    if (CtrlWhere[i].WhereName == whereName)
                        {
                        // The replaced controls are let go; the new ones are subscribed below.
                        foreach (var t in CtrlWhere[i].Ctrl)
                            {
                            if (t.Ctrl is TextBox) (t.Ctrl as TextBox).TextChanged -= CtrlChanged;
                            if (t.Ctrl is ComboBox) (t.Ctrl as ComboBox).SelectedValueChanged -= CtrlChanged;
                            if (t.Ctrl is ListBox) (t.Ctrl as ListBox).SelectedValueChanged -= CtrlChanged;
                            if (t.Ctrl is DateTimePicker) (t.Ctrl as DateTimePicker).ValueChanged -= CtrlChanged;
                            if (t.Ctrl is CheckBox) (t.Ctrl as CheckBox).CheckedChanged -= CtrlChanged;
                            }
                        CtrlWhere[i].Ctrl = ctrl;
                        CtrlWhere[i].AddWhere = addwhere;
                        replace = true;
                        }
                    ctrlWhere[i] = CtrlWhere[i];
                    }
                if (!replace)
                    CtrlWhere = ctrlWhere;
                }
            if (!replace)
                {
                // The empty last slot of the enlarged array receives the new entry.
                CtrlWhere[CtrlWhere.Length - 1].Ctrl = ctrl;
                CtrlWhere[CtrlWhere.Length - 1].AddWhere = addwhere;
                CtrlWhere[CtrlWhere.Length - 1].WhereName = whereName;
                }
            // Only these five control types raise ChangeWhere; a control of any other type never
            // triggers it and reads as "".
            foreach (var t in ctrl)
                {
                if(t.Ctrl is TextBox)
                    (t.Ctrl as TextBox).TextChanged += CtrlChanged;
                if (t.Ctrl is ComboBox)
                    (t.Ctrl as ComboBox).SelectedValueChanged += CtrlChanged;
                if (t.Ctrl is ListBox)
                    (t.Ctrl as ListBox).SelectedValueChanged += CtrlChanged;
                if (t.Ctrl is DateTimePicker)
                    (t.Ctrl as DateTimePicker).ValueChanged += CtrlChanged;
                if(t.Ctrl is CheckBox)
                    (t.Ctrl as CheckBox).CheckedChanged += CtrlChanged;
                }
            }
        else
            {
            if (CtrlWhere == null) return;
            bool found = false;
            foreach (StructWhere w in CtrlWhere)
                if (w.WhereName == whereName) found = true;
            if (!found) return;
            bool del = false;
            StructWhere[] ctrlWhere = null;
            // With one entry left, ctrlWhere stays null, so CtrlWhere becomes null.
            if (CtrlWhere.Length > 1)
                ctrlWhere = new StructWhere[CtrlWhere.Length - 1];
            for (int i = 0; i < CtrlWhere.Length; i++)
                {
                if (CtrlWhere[i].WhereName == whereName)
                    {
                    foreach (var t in CtrlWhere[i].Ctrl)
                        {
                        if (t.Ctrl is TextBox)
                            (t.Ctrl as TextBox).TextChanged -= CtrlChanged;
                        if (t.Ctrl is ComboBox)
                            (t.Ctrl as ComboBox).SelectedValueChanged -= CtrlChanged;
                        if (t.Ctrl is ListBox)
                            (t.Ctrl as ListBox).SelectedValueChanged -= CtrlChanged;
                        if (t.Ctrl is DateTimePicker)
                            (t.Ctrl as DateTimePicker).ValueChanged -= CtrlChanged;
                        if (t.Ctrl is CheckBox)
                            (t.Ctrl as CheckBox).CheckedChanged -= CtrlChanged;
                        }
                    del = true;
                    }
                else
                    ctrlWhere[(del) ? i - 1 : i] = CtrlWhere[i];
                }
            CtrlWhere = ctrlWhere;
            }
        AddOrDelWhere?.Invoke(null, new System.EventArgs());
        }
    /// <summary>
    /// Добавить Where не связанный с Controls
    /// </summary>
    /// <param name="addORdel"> Add - true; Del - false</param>
    /// <param name="addwhere">Добавляем в Where c And</param>
    /// <param name="sqlPar">заполнение этого массива обязательно</param>
    /// <param name="whereName">Уникальное Name</param>
    public void AddWhere(bool addORdel, string addwhere,SqlParameter[]sqlPar, string whereName)
        {
        // In add mode, copying stops at the first matching name, and that entry is overwritten in
        // the current array. In delete mode every other entry is copied down, so deleting "b" from
        // [a,b,c] fills where with [a,c].
        int indexCur = -1;
        WhereSql[] where = new WhereSql[SqlWhere == null ? 1 : SqlWhere.Length + 1];
        if (SqlWhere != null)
            {
            for (int i = 0; i < SqlWhere.Length; i++)
                {
                if (whereName == SqlWhere[i].WhereName)
                    {
                    indexCur = i;
                    if (addORdel)
                        {
                        break;
                        }
                    }

                // With no match, the extra last slot of where stays empty for the new entry.
                if (addORdel)
                    where[i] = SqlWhere[i];
                else if (indexCur != i)
                    where[(indexCur == -1) ? i : i - 1] = SqlWhere[i];
                }
            }

        if (addORdel)
            {
            if (indexCur == -1)
                {
                if (SqlWhere != null)
                    indexCur = SqlWhere.Length;
                else indexCur = 0;
                SqlWhere = where;
                }
            // On a match this writes into the existing array; otherwise into the freshly adopted
            // one.
            SqlWhere[indexCur].Where = addwhere;
            SqlWhere[indexCur].SqlPar = sqlPar;
            SqlWhere[indexCur].WhereName = whereName;
            }
        else
            {
            // Deleting an absent name changes nothing and raises no event.
            if (indexCur == -1) return;
            // Deleting the only entry leaves an empty array, not null.
            SqlWhere = new WhereSql[SqlWhere.Length - 1];
            for (int i = 0; i < SqlWhere.Length; i++)
                {
                SqlWhere[i] = where[i];
                }
            }
        AddOrDelWhere?.Invoke(null, new System.EventArgs());
        }
    private void CtrlChanged(object sender, System.EventArgs e)
        {
        //! Отключена обработка событий
        if (((Control)sender).Tag != null && ((Control)sender).Tag +"" == "NotEvent") return;
        // A control whose Tag is "NotEvent" changes without raising ChangeWhere.
        ChangeWhere?.Invoke(sender, new System.EventArgs());
        }
    #region Функции
    /// <summary>
    /// Unknown control types yield "". A ListBox or ComboBox without a selection yields null, which
    /// becomes 0 for Int32, Decimal and Double, and "" for String; DateTime and Boolean values pass
    /// unchanged. For example, an empty TextBox typed Int32 gives 0.
    /// </summary>
    public static object GetValueFromControl(StructCtrl ctrl)
        {
        object val = "";
        if (ctrl.Ctrl is TextBox)
            val = (ctrl.Ctrl as TextBox).Text;
        if (ctrl.Ctrl is ListBox)
            val = (ctrl.Ctrl as ListBox).SelectedValue;
        if (ctrl.Ctrl is ComboBox)
            val = (ctrl.Ctrl as ComboBox).SelectedValue;
        if (ctrl.Ctrl is DateTimePicker)
            val = (ctrl.Ctrl as DateTimePicker).Value;
        if (ctrl.Ctrl is CheckBox)
            val = (ctrl.Ctrl as CheckBox).Checked;
        switch (ctrl.StrType)
            {
            case "System.Int32":
                if (val==null || val.ToString()=="") val = 0;
                break;
            case "System.String":
                if (val == null) val = "";
                break;
            case "System.Decimal":
                if (val == null || val.ToString() == "") val = 0;
                break;
            case "System.Double":
                if (val == null || val.ToString() == "") val = 0;
                break;
            }
        return val;
        }
    #endregion

    }
}
