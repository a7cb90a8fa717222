/*
 * Entity for one row of sys_data. Apart from the int enable flag and the updatetime timestamp,
 * every column is held as a string.
 */
using System;
using MidaLia.bean;
using MidaLia.dao;

namespace MidaLia.entity
{
	/// <summary>
	/// The attribute, not the class name, sets the table, the key column id and UUID generation for
	/// that key.
	/// </summary>
	[Table(TableName = "sys_data", Pk = "id", GenType = GenType.UUID)]
	public class DBDataTable : BaseEntity
	{
		public string id { get; set; }
		public string name { get; set; }
		public string tableName { get; set; }
		public string title { get; set; }
		public string columns { get; set; }
		public string queryform { get; set; }
		public string type { get; set; }
		public int enable { get; set; }
		public string fromer { get; set; }
		public string permissionID { get; set; }
		public string data { get; set; }
		public DateTime updatetime { get; set; }
		public string relation { get; set; }
		public string param { get; set; }
		public string conn { get; set; }
	}
}
