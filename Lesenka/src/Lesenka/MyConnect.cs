namespace Lesenka
{
    /// <summary>
    /// The connection string of the program's main database (Data.mdb).
    /// </summary>
    public class MyConnect
    {
        public string ConnectionString { get; set; }
    }
}
