using System;
using System.Windows.Forms;

/// <summary>
/// Helpers around waiting for a connection and for a control's thread.
/// </summary>
public partial class SQLConnectWait
{
    public static void InvokeEx(Control c, Action a)
    {
        c.InvokeEx(a);
    }
}
