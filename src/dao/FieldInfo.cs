using System;
using MidaLia.lang;

namespace MidaLia.dao
{
    /// <summary>
    /// 字段信息类
    /// </summary>
    public class FieldInfo
    {
        /// <summary>
        /// 字段名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 字段类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 字段数据类型
        /// </summary>
        public int DataType { get; set; } = -1;
        /// <summary>
        /// 字段长度
        /// </summary>
        public int Length { get; set; } = -1;
        /// <summary>
        /// 字段默认值
        /// </summary>
        public string Dvalue { get; set; }
        /// <summary>
        /// 字段精度
        /// </summary>
        public int Holden { get; set; }
        /// <summary>
        /// 生成器
        /// </summary>
        public int Gen { get; set; } = 0;
        /// <summary>
        /// 是否为主键
        /// </summary>
        public bool Pk { get; set; }
        /// <summary>
        /// 操作编码
        /// </summary>
        public int ActionCode { get; set; } = 0;
        /// <summary>
        /// 是否可以为空
        /// </summary>
        public bool IsNull { get; set; }
        /// <summary>
        /// 原字段名称
        /// </summary>
        public string OldName { get; set; }
        /// <summary>
        /// 唯一
        /// </summary>
        public bool Unique { get; set; } = false;
        /// <summary>
        /// 描述
        /// </summary>
        public string Descr { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// 字段名
        /// </summary>
        public string FieldName { get; set; }
        /// <summary>
        /// 别名
        /// </summary>
        public string As { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
    }
}
