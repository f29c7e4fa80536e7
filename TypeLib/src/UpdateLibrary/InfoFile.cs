using System;
using System.Runtime.Serialization;

namespace UpdateLibrary
{
    /// <summary>
    /// One file of the program as the client and the update service compare them: its name, its
    /// folder below the program's folder, size, date and MD5.
    /// </summary>
    [DataContract]
    public class InfoFile
    {
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// The folder below the program's folder ("" for the program's folder itself).
        /// </summary>
        [DataMember]
        public string FileDir { get; set; }

        [DataMember]
        public string FullFileName { get; set; }

        [DataMember]
        public long FileLength { get; set; }

        [DataMember]
        public DateTime FileDate { get; set; }

        [DataMember]
        public string MD5Hash { get; set; }
    }
}
