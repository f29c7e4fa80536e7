// Stand-in for the maker's update service (WCF, BasicHttpBinding SOAP 1.1, contract TelvoRaUpdateContract in
// namespace http://tempuri.org/, as UpdateLib.cs calls it): compares the client's file list with a folder of
// current files (setting UpdateFolder), answers the files to load (missing on the client or newer) and to drop
// (the client's copies they replace), packs the files to load (GZip of the files one after another in the
// asked order) with the MD5 of the pack and of the unpacked bytes, answers TestConnected, and has no schema
// script to give (GetScriptUpdateNew, like any other operation, gets a SOAP fault).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace StandInServer
{
    public static class UpdateService
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/", Ns = "http://tempuri.org/";

        /// <summary>The file description of the contract (UpdateLibrary.InfoFile on the client).</summary>
        [DataContract(Name = "InfoFile", Namespace = "http://schemas.datacontract.org/2004/07/UpdateLibrary")]
        public class InfoFile
        {
            [DataMember] public DateTime FileDate { get; set; }
            [DataMember] public string FileDir { get; set; }
            [DataMember] public long FileLength { get; set; }
            [DataMember] public string FileName { get; set; }
            [DataMember] public string FullFileName { get; set; }
            [DataMember] public string MD5Hash { get; set; }

            /// <summary>Folder and name relative to the program's folder, '/'-separated.</summary>
            public string RelativePath => string.Join("/", (FileDir ?? "").Split('/', '\\').Where(p => p != "").Concat(new[] { FileName }));

            /// <summary>What files are compared by: the path without regard to case, as on the program's Windows.</summary>
            public string Key => RelativePath.ToLowerInvariant();
        }

        private static string Folder => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Program.Setting("UpdateFolder", "Update")));

        public static void Handle(HttpListenerContext ctx, string rest)
        {
            try
            {
                Answer(ctx);
            }
            catch (Exception e)
            {
                Fault(ctx, e.Message);
            }
        }

        private static void Answer(HttpListenerContext ctx)
        {
            string action = (ctx.Request.Headers["SOAPAction"] ?? "").Trim('"');
            string op = action.Substring(action.LastIndexOf('/') + 1);
            var body = XDocument.Parse(Program.ReadBody(ctx.Request)).Descendants(XName.Get("Body", Soap)).First().Elements().First();
            switch (op)
            {
                case "TestConnected":
                    Reply(ctx, null, w => w.WriteElementString("TestConnectedResult", Ns, "Connected"), "TestConnectedResponse");
                    return;
                case "SynchronizedInstallFile":
                    var client = Read(body.Element(XName.Get("files", Ns)));
                    var have = client.GroupBy(f => f.Key).ToDictionary(g => g.Key, g => g.First());
                    var forLoad = Current().Where(f => !have.ContainsKey(f.Key) || Seconds(f.FileDate) > Seconds(have[f.Key].FileDate)).ToArray();
                    var unLoad = forLoad.Where(f => have.ContainsKey(f.Key)).Select(f => Relative(have[f.Key])).ToArray();
                    Program.Log("update SynchronizedInstallFile: " + client.Length + " files of the client; load [" +
                                string.Join(", ", forLoad.Select(f => f.RelativePath)) + "], drop [" + string.Join(", ", unLoad.Select(f => f.RelativePath)) + "]");
                    Reply(ctx, null, w =>
                    {
                        Serializer("unLoad").WriteObject(w, unLoad);
                        Serializer("forLoad").WriteObject(w, forLoad);
                    }, "SynchronizedInstallFileResponse");
                    return;
                case "DownloadInstallFilePackMd5":
                    var files = Read(body.Element(XName.Get("Fileinfo", Ns)));
                    var all = new MemoryStream();
                    foreach (var f in files)
                    {
                        var b = File.ReadAllBytes(InFolder(f.RelativePath));
                        all.Write(b, 0, b.Length);
                    }
                    var pack = new MemoryStream();
                    using (var gz = new GZipStream(pack, CompressionMode.Compress, true))
                        all.WriteTo(gz);
                    Program.Log("update DownloadInstallFilePackMd5: " + files.Length + " files, " + all.Length + " bytes, packed " + pack.Length);
                    Reply(ctx, w =>
                    {
                        w.WriteElementString("MD5Hash", Ns, Md5(all.ToArray()));
                        w.WriteElementString("MD5HashCompress", Ns, Md5(pack.ToArray()));
                    }, w =>
                    {
                        w.WriteStartElement("File", Ns);
                        var p = pack.ToArray();
                        w.WriteBase64(p, 0, p.Length);
                        w.WriteEndElement();
                    }, "FileStreamMd5");
                    return;
                default:
                    Fault(ctx, op == "GetScriptUpdateNew" ? "No database script to give." : "Unknown operation " + action);
                    return;
            }
        }

        private static void Fault(HttpListenerContext ctx, string text)
        {
            Program.Log("update: fault, " + text);
            Reply(ctx, null, w =>
            {
                w.WriteStartElement("s", "Fault", Soap);
                w.WriteElementString("faultcode", "s:Server");
                w.WriteElementString("faultstring", text);
                w.WriteEndElement();
            }, null, 500);
        }

        /// <summary>The current files: every file under the update folder.</summary>
        private static IEnumerable<InfoFile> Current()
        {
            if (!Directory.Exists(Folder)) return new InfoFile[0];
            return Directory.GetFiles(Folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).Select(f =>
            {
                var i = new FileInfo(f);
                string dir = i.DirectoryName.Length > Folder.Length ? i.DirectoryName.Substring(Folder.Length + 1) : "";
                return new InfoFile
                {
                    FileDate = i.LastWriteTime, FileDir = dir.Replace('/', '\\'), FileLength = i.Length, FileName = i.Name,
                    MD5Hash = Md5(File.ReadAllBytes(f))
                };
            });
        }

        /// <summary>The client's file as it is told back: its folder relative to the program's folder, '\'-separated.</summary>
        private static InfoFile Relative(InfoFile f)
        {
            string dir = string.Join("\\", (f.FileDir ?? "").Split('/', '\\').Where(p => p != ""));
            return new InfoFile { FileDate = f.FileDate, FileDir = dir, FileLength = f.FileLength, FileName = f.FileName };
        }

        /// <summary>A file of the update folder by its key; nothing outside that folder is given.</summary>
        private static string InFolder(string path)
        {
            string full = Path.GetFullPath(Path.Combine(Folder, path));
            if (!full.StartsWith(Folder + Path.DirectorySeparatorChar) || !File.Exists(full))
                throw new FileNotFoundException("Not an update file: " + path);
            return full;
        }

        private static long Seconds(DateTime d) => d.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond;

        private static DataContractSerializer Serializer(string name) => new DataContractSerializer(typeof(InfoFile[]), name, Ns);

        private static InfoFile[] Read(XElement e)
        {
            return e == null ? new InfoFile[0] : (InfoFile[])Serializer(e.Name.LocalName).ReadObject(e.CreateReader()) ?? new InfoFile[0];
        }

        private static string Md5(byte[] b)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(b).Select(x => x.ToString("x2")));
        }

        private static void Reply(HttpListenerContext ctx, Action<XmlWriter> header, Action<XmlWriter> body, string wrapper, int status = 200)
        {
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("s", "Envelope", Soap);
                if (header != null)
                {
                    w.WriteStartElement("s", "Header", Soap);
                    header(w);
                    w.WriteEndElement();
                }
                w.WriteStartElement("s", "Body", Soap);
                if (wrapper != null) w.WriteStartElement(wrapper, Ns);
                body(w);
                if (wrapper != null) w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }
            Program.Reply(ctx, status, "text/xml", sb.ToString());
        }
    }
}
