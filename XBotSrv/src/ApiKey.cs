/*
 * Serializable data contract for an API key record, carrying its number, uid, note and creation
 * time.
 */
using System;
using System.Runtime.Serialization;

namespace XBotSrv
{
	[Serializable, DataContract]
	public class ApiKey
	{
		[DataMember]
		public int keyApi { get; set; }

		[DataMember]
		public String uidApi { get; set; }
		[DataMember]
		public String noteApi { get; set; }
		[DataMember]
		public DateTime dateCreate { get; set; }

		public ApiKey() {
			// Stamped with local time, not UTC.
			dateCreate = DateTime.Now;
		}

	}
}
