using System.Security.Principal;
using System.Windows.Forms;

namespace TypeLib
{
    public static class MyComputer
    {
        /// <summary>
        /// Whether the program runs with administrator rights; with showMessage, says so when it doesn't.
        /// </summary>
        public static bool IsAdmin(bool showMessage)
        {
            bool admin;
            using (var identity = WindowsIdentity.GetCurrent())
                admin = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            if (!admin && showMessage)
                MessageBox.Show("Запустите программу с правами администратора", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return admin;
        }
    }
}
