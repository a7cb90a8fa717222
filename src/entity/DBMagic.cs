/*
 * Entity for one row of sys_magic, keyed by a string id with UUID generation; columns are strings
 * except the updatetime timestamp and the isbindtable int.
 */
using System;
using MidaLia.bean;
using MidaLia.dao;

namespace MidaLia.entity
{
	[Table(TableName = "sys_magic", Pk = "id", GenType = GenType.UUID)]
	public class DBMagic : BaseEntity
	{
		public string id { get; set; }
		public string content { get; set; }
		public string creator { get; set; }
		public string outtime { get; set; }
		public string tableName { get; set; }
		public string resID { get; set; }
		public string title { get; set; }
		public string formfields { get; set; }
		public string infolog { get; set; }
		public DateTime updatetime { get; set; }
		public string descr { get; set; }
		/// <summary>
		/// A new instance starts with datatype set to json, and that value stays unless a caller
		/// sets another.
		/// </summary>
		public string datatype { get; set; } = "json";
		public string icon { get; set; }
		public string cmenuid { get; set; }
		public int isbindtable { get; set; }
	}
}
