using System;
using System.Windows.Forms;

/// <summary>
/// Formatting and small conversions used all over the program, as plain static calls and as
/// extension methods.
/// </summary>
public static class HelperType
{
    /// <summary>
    /// The number without trailing zeros, in the current culture: 1.2500 gives "1,25" in ru-RU.
    /// </summary>
    public static string ToStringTrim(this decimal d)
    {
        return d.ToString("0.############################");
    }

    /// <summary>
    /// Day, month, year and time, as dd.MM.yyyy HH:mm:ss.
    /// </summary>
    public static string ToString103(this DateTime d)
    {
        return d.ToString("dd.MM.yyyy HH:mm:ss");
    }

    /// <summary>
    /// A UTC time (as the exchanges give it) in local time; the Kind of d is not looked at.
    /// </summary>
    public static DateTime ConvertTimeFromUtc(this DateTime d)
    {
        return DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime();
    }

    public static DateTime ConvertTimeToUtc(this DateTime d)
    {
        return d.Kind == DateTimeKind.Utc ? d : DateTime.SpecifyKind(d, DateTimeKind.Local).ToUniversalTime();
    }

    /// <summary>
    /// The distance from price a to price b in percent of a, always positive; 0 when a is 0.
    /// </summary>
    public static decimal Raznica(this decimal a, decimal b)
    {
        return a == 0 ? 0 : Math.Abs(b - a) / a * 100;
    }

    /// <summary>
    /// Runs the action on the control's thread. A control not yet shown (no handle, e.g. on a hidden
    /// panel) goes through its nearest parent that has one, as .NET's InvokeRequired does; Mono's
    /// answers false from any thread.
    /// </summary>
    public static void InvokeEx(this Control c, Action a)
    {
        while (!c.IsHandleCreated && c.Parent != null) c = c.Parent;
        if (c.InvokeRequired)
            c.Invoke(a);
        else
            a();
    }
}
