/*
 * Entity for one temporarily uploaded file in sys_res_tempfiles, with isdeleted and isexist kept
 * as ints and a sametimes counter.
 */
using System;
using MidaLia.bean;
using MidaLia.dao;

namespace MidaLia.entity
{
	/// <summary>
	/// 临时上传的文件列表
	/// </summary>
	[Table(TableName = "sys_res_tempfiles", Pk = "id", GenType = GenType.UUID)]
	public class DBTempFiles : BaseEntity
	{
		//主键
		public string id { get; set; }

		public string oldname { get; set; }

		public string savename { get; set; }

		public string resid { get; set; }

		public string md5 { get; set; }

		public string creator { get; set; }

		public int isdeleted { get; set; }
		public DateTime outtime { get; set; }

		public int isexist { get; set; }

		/// <summary>
		/// createtime and updatetime start at the local time of construction and sametimes at 0, so
		/// a new row needs none of them set.
		/// </summary>
		public DateTime createtime { get; set; } = DateTime.Now;

		public int sametimes { get; set; } = 0;

		/// <summary>
		/// fileData is the only property marked IsExt in this class; it holds raw bytes next to the
		/// filepath string.
		/// </summary>
		[Column(IsExt = true)]
		public byte[] fileData { get; set; }

		public DateTime updatetime { get; set; } = DateTime.Now;

		public string filepath { get; set; }
	}
}
