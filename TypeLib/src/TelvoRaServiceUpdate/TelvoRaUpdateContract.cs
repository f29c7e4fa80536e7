using System;
using System.IO;
using System.ServiceModel;
using UpdateLibrary;

namespace TelvoRaServiceUpdate
{
    /// <summary>
    /// The maker's update service (WCF, SOAP): which files of a program are to be loaded and dropped,
    /// the files to load as one compressed pack, a connection test and the database script.
    /// </summary>
    [ServiceContract]
    public interface TelvoRaUpdateContract
    {
        /// <summary>Compares the client's files with the current ones of program idProg.</summary>
        [OperationContract]
        void SynchronizedInstallFile(InfoFile[] files, int idProg, out InfoFile[] unLoad, out InfoFile[] forLoad);

        /// <summary>The files of the list, one after another, compressed, with the MD5 of the pack and of the unpacked bytes.</summary>
        [OperationContract]
        FileStreamMd5 DownloadInstallFilePackMd5(FilesList list);

        [OperationContract]
        string TestConnected();

        /// <summary>The database script from version Ver up for the client.</summary>
        [OperationContract]
        ScryptUpdate GetScriptUpdateNew(ParamInfo p);
    }

    [MessageContract]
    public class FilesList
    {
        [MessageBodyMember(Order = 1)]
        public InfoFile[] Fileinfo { get; set; }

        /// <summary>The program's id.</summary>
        [MessageBodyMember(Order = 2)]
        public int Razd { get; set; }
    }

    [MessageContract]
    public class FileStreamMd5 : IDisposable
    {
        /// <summary>MD5 of the unpacked bytes, lowercase hex.</summary>
        [MessageHeader]
        public string MD5Hash { get; set; }

        /// <summary>MD5 of the pack, lowercase hex.</summary>
        [MessageHeader]
        public string MD5HashCompress { get; set; }

        [MessageBodyMember]
        public Stream File { get; set; }

        public void Dispose()
        {
            File?.Dispose();
        }
    }

    [MessageContract]
    public class ParamInfo
    {
        [MessageBodyMember(Order = 1)]
        public int Ver { get; set; }

        [MessageBodyMember(Order = 2)]
        public long IdKlient { get; set; }

        [MessageBodyMember(Order = 3)]
        public int Prog { get; set; }
    }

    [MessageContract]
    public class ScryptUpdate
    {
        /// <summary>The script's length in bytes.</summary>
        [MessageHeader]
        public int Len { get; set; }

        [MessageBodyMember]
        public Stream ByteStream { get; set; }
    }
}
