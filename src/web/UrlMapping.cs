using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web;
using MidaLia.lang;
using MidaLia.web;
using MidaLia.ioc;
using MidaLia.data;

namespace MidaLia.web
{
    /// <summary>
    /// 请求映射配置
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class UrlMapping : Attribute
    {
        /// <summary>
        /// 请求的地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Get 还是Post
        /// </summary>
        public string MethodType { get; set; }

        /// <summary>
        /// 数据类型 Json,Text
        /// </summary>
        public string ReDataType { get; set; }

        /// <summary>
        /// 获取或设置类的类型
        /// </summary>
        public Type ClassType { get; set; }

        /// <summary>
        /// 获取或设置方法信息对象
        /// </summary>
        public MethodInfo Funinfo { get; set; }

        /// <summary>
        /// When true, the first handler argument is filled from the request even when its name does
        /// not match a key.
        /// </summary>
        public bool FirstAny { get; set; } = false;
    }


    /// <summary>
    /// 应用全局类
    /// </summary>
    public class YFGlobal
    {
        /// <summary>
        /// The private constructor keeps this type static-only.
        /// </summary>
        YFGlobal() { }
        /// <summary>
        /// 请求映射
        /// </summary>
        public static Dictionary<string, UrlMapping> UrlMappings = new Dictionary<string, UrlMapping>();
    }
}
