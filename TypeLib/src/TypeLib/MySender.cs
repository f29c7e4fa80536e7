namespace TypeLib
{
    /// <summary>
    /// Who is asking the services: the program's id, the client's id and the database version.
    /// </summary>
    public static class MySender
    {
        public static long IdKlient { get; set; }
        public static int IdProg { get; set; }
        public static int DBVer { get; set; }

        public static void SetIDProg(int id)
        {
            IdProg = id;
        }
    }
}
