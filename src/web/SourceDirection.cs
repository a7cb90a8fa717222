using System;
using System.Web;
using MidaLia.bean;
using MidaLia.dao;
using MidaLia.data;
using MidaLia.json;
using MidaLia.lang;

namespace MidaLia.web
{
    /// <summary>
    /// Where a source value is read from; WebApp is set far from the others at 100.
    /// </summary>
    public enum SourceDirection
    {
        /// <summary>
        /// 从内存中取得
        /// </summary>
        Memory = 0,
        /// <summary>
        /// 从配置文件内取得
        /// </summary>
        ConfigFile=1,
        /// <summary>
        /// 从应用程序（全局Application）取得
        /// </summary>
        Application =2,
        //其它
        WebApp=100
    }
}
