/*
 * Entity for one stored file in sys_res_files: names, uploader, owning resource, path, storage
 * medium, checksum, size, content as base64 text or raw bytes, status and version.
 */
using System;
using MidaLia.bean;
using MidaLia.dao;

namespace MidaLia.entity
{
	/// <summary>
	/// 资源所有文件
	/// </summary>
	[Table(TableName = "sys_res_files")]
	public class DBResFile : BaseEntity
	{
		/// <summary>
		/// Here the key and its UUID generation are marked on the property itself instead of on the
		/// Table attribute.
		/// </summary>
		[Column(Pk = true, Gen = GenType.UUID)]
		public string id { get; set; }

        public string suffix { get; set; }

		public string oldname { get; set; }

        public string filename { get; set; }

		public string uploader { get; set; }

        public string resid { get; set; }

        public string filepath { get; set; }

        public string storemedia { get; set; }

        public string usetype { get; set; }

        public string groupid { get; set; }

        public string inway { get; set; }
        public int filelevel { get; set; }

        public string filesize { get; set; }

        public string rewrites { get; set; }
        public string md5 { get; set; }

        public string base64 { get; set; }

        public byte[] filedata { get; set; }

        public string status { get; set; }

        /// <summary>
        /// createtime is marked read-only for the column mapping, while updatetime below takes the
        /// local clock time when each instance is built.
        /// </summary>
        [Column(ReadOnly = true)]
        public DateTime createtime { get; set; }

		public DateTime updatetime { get; set; } = DateTime.Now;

		/// <summary>
		/// IsNew is the only bool here and the only property marked IsExt.
		/// </summary>
		[Column(IsExt = true)]
		public bool IsNew { get; set; }
		public string version { get; set; }
	}
}
