namespace Lesenka
{
    /// <summary>
    /// The program's name for TypeLib.Dbg (Program.cs: using Dbg = Lesenka.Dbg).
    /// </summary>
    public class Dbg : TypeLib.Dbg
    {
        public Dbg(params object[] args) : base(args)
        {
        }
    }
}
