using System;
using System.Runtime.Serialization;

namespace TypeLib
{
    /// <summary>
    /// The service's answer: Code below 0 is a refusal or failure with its text in CodeDescr;
    /// otherwise CodeDescr carries the data (XML).
    /// </summary>
    [Serializable, DataContract]
    public class Responce
    {
        [DataMember]
        public int Code { get; set; }

        [DataMember]
        public string CodeDescr { get; set; }
    }
}
