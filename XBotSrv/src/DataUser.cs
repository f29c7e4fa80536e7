/*
 * Serializable contracts for user data: a record keyed by a gui string, holding a list of typed
 * data entries and a deletion time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace XBotSrv
{
	[Serializable, DataContract]
	public class DataUserInfo
	{
		[DataMember]
		public String typeData { get; set; }
		[DataMember]
		public String Data { get; set; }
	}

	[Serializable, DataContract]
	public class DataUser
	{
		[DataMember]
		public String gui { get; set; }

		[DataMember]
		public List<DataUserInfo> data { get; set; }

		[DataMember]
		public long timeDelete { get; set; }

		public DataUser() {
			// A constructed instance starts with an empty list rather than null.
			data = new List<DataUserInfo>();
		}
	}

}
