using System;
using System.CodeDom.Compiler;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;
using System.Data.SQLite;
using MidaLia.lang;
using MidaLia.dao;
using MidaLia.data;

namespace MidaLia.bean
{
    /// <summary>
    /// 通用表模型
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class Table : Attribute
    {
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName { get; set; } = null;

        /// <summary>
        /// 主键，默认id
        /// </summary>
        public string Pk { get; set; } = "id";

        /// <summary>
        /// 删除标记
        /// </summary>
        public string DeleteMark { get; set; } = null; //用于逻辑删除字段名

        /// <summary>
        /// Unless set, every table generates UUID keys, so a Column's Gen only matters when this is
        /// changed to NoGen or the key-level override applies.
        /// </summary>
        public GenType GenType { get; set; } = GenType.UUID;
    }

    /// <summary>
    /// 字段模型
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class Column : Attribute
    {
        /// <summary>
        /// 字段类型，若为数字inttype=-1就不设定此值
        /// </summary>
        public FieldDataType DataType { get; set; }

        /// <summary>
        /// 字段名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 可为空
        /// </summary>
        public bool IsNull { get; set; }

        /// <summary>
        /// 是否主键，只有一个主键
        /// </summary>
        public bool Pk { get; set; } = false; 

        /// <summary>
        /// 自动生成
        /// </summary>
        public GenType Gen { get; set; } = GenType.NoGen;

        /// <summary>
        /// 默认值
        /// </summary>
        public object Dvalue { get; set; } = null;

        /// <summary>
        /// 只读，不处理
        /// </summary>
        public bool ReadOnly { get; set; } = false; //只读设置不更新

        /// <summary>
        /// 长度
        /// </summary>
        public int Length { get; set; } = -1;

        /// <summary>
        /// 小数位，-1代表不限
        /// </summary>
        public int Holden { get; set; } = -1;

        /// <summary>
        /// 自动增加
        /// </summary>
        public bool AutoNum { get; set; } = false;

        /// <summary>
        /// 唯一
        /// </summary>
        public bool Unique { get; set; } = false;

        /// <summary>
        /// 是否外键
        /// </summary>
        public bool Fk { get; set; } = false;

        /// <summary>
        /// 对字段说明
        /// </summary>
        public string Descr { get; set; } = null; //字段说明

        /// <summary>
        /// 忽略字段，不做同步
        /// </summary>
        public bool IsExt { get; set; } = false;

        /// <summary>
        /// 等同删除标记
        /// </summary>
        public bool IsDeleteMark { get; set; } = false;

        /// <summary>
        /// 查询时不处理此字段的自动转化
        /// </summary>
        public bool IsQuiet { get; set; } = false;

        /// <summary>
        /// 自定义
        /// </summary>
        public Func<object, bool> Diy { get; set; } = null;

        public Column() { }
    }
}
