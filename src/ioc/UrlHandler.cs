/*
 * Answers HTTP requests by looking the request path up in a table of attributed methods, invoking
 * the match and replying with its result as JSON, or as JSONP when the query string has a
 * callback. Each request first calls Start, which fills the table once per application domain.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using MidaLia.lang;
using MidaLia.web;

namespace MidaLia.ioc
{
    /// <summary>
    /// 请求处理: 第一次请求时加载配置并注册所有[UrlMapping]方法, 之后按请求路径调用对应方法并回复JSON或JSONP
    /// </summary>
    public class UrlHandler : IHttpHandler
    {
        static readonly object _lock = new object();
        static bool _started = false;

        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            Start();
            var callback = context.Request.QueryString["callback"];
            // Example: /app/api/list in an application rooted at /app becomes ~/api/list, then
            // /api/list, which is the key looked up.
            var path = VirtualPathUtility.ToAppRelative(context.Request.Path).TrimStart('~');
            if (!YFGlobal.UrlMappings.TryGetValue(path, out var mapping))
            {
                Reply.replyJsonp(callback, 404, "接口不存在");
                return;
            }
            var args = ArgumentMaps.ForRequestParams(mapping, context);
            // Instance methods get a new object per request through the parameterless constructor;
            // static ones run without a target.
            var target = mapping.Funinfo.IsStatic ? null : Activator.CreateInstance(mapping.ClassType);
            var result = mapping.Funinfo.Invoke(target, args);
            context.Response.ContentType = Strings.HasValue(callback) ? "application/javascript" : "application/json";
            Reply.replyJsonp(callback, result);
        }

        /// <summary>
        /// 加载配置并注册所有的UrlMapping
        /// </summary>
        static void Start()
        {
            lock (_lock)
            {
                // The flag is checked under the lock and set only after a complete scan, so
                // concurrent first requests scan once, and a scan that throws runs again on the
                // next request.
                if (_started) return;
                Configs.LoadSettingsFromWebConfig(null);
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        // A partly loadable assembly still contributes the types that loaded; the
                        // ones that failed are null entries.
                        types = e.Types.Where(x => x != null).ToArray();
                    }
                    foreach (var type in types)
                    {
                        foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        {
                            var mapping = method.GetCustomAttribute<UrlMapping>();
                            if (mapping == null) continue;
                            mapping.ClassType = type;
                            mapping.Funinfo = method;
                            // A later method with the same Url replaces the earlier one.
                            YFGlobal.UrlMappings[mapping.Url] = mapping;
                        }
                    }
                }
                _started = true;
            }
        }
    }
}
