/*
 * Entity for one row of sys_res_config, holding a storage configuration: directory and prefix
 * paths, int flags, allowed suffixes, the storage medium, a maximum file size and extra JSON kept
 * as text in param.
 */
using System;
using MidaLia.bean;
using MidaLia.dao;

namespace MidaLia.entity
{
	/// <summary>
	/// Unlike the other entities here, this attribute names only the table, with no key column or
	/// generation type.
	/// </summary>
	[Table(TableName = "sys_res_config")]
	public class DBResConfig : BaseEntity
	{
		/// <summary>
		/// 配置修改时间
		/// </summary>
		public DateTime updatetime { set; get; }

		public DateTime createtime { set; get; }

		public string dirpath { set; get; }

		public int isshare { set; get; }

		public int isbase64 { set; get; }

		public int isbtye { set; get; }

		public string version { set; get; }

		public int isautoscan { set; get; }

		public string allowsuffix { set; get; }

		public string storemedia { set; get; }

		public string prefixpath { set; get; }

		public int maxfilesize { set; get; }

		/// <summary>
		/// 主键Id
		/// </summary>
		public string id { get; set; }
		/// <summary>
		/// 配置存储名称
		/// </summary>
		public string name { get; set; }
		/// <summary>
		/// 配置整理名称
		/// </summary>

		public string orgname { get; set; }
		/// <summary>
		/// 存储类型，来自配置
		/// </summary>
		public string type { get; set; }
		/// <summary>
		/// 是否统一管理文件。1是，其他不是
		/// </summary>
		public int ismanage { get; set; }


		/// <summary>
		/// 其他json配置
		/// </summary>
		public string param { get; set; }

	}
}
