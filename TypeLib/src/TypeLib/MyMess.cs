namespace TypeLib
{
    public static class MyMess
    {
        /// <summary>
        /// A message (MyMessage) that closes itself after seconds; caption, when not empty, is its title.
        /// </summary>
        public static void ShowMessage(string message, int seconds, string caption)
        {
            using (var frm = new MyMessage(message, MyMessage.StatusWarning.Message, null, null, null, 1, 1, seconds))
            {
                if (caption != "") frm.Text = caption;
                frm.ShowDialog();
            }
        }
    }
}
