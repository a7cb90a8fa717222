using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using MidaLia.dao;
using MidaLia.ioc;

namespace MidaLia.Tests
{
    /// <summary>
    /// The site (src/web.config and App_Data/settings.json) copied under the temporary folder and
    /// hosted by ASP.NET in an application domain of its own; Request hands a request made in the
    /// test to the handler there, as ASP.NET does.
    /// </summary>
    public class Site : MarshalByRefObject
    {
        static Site host;

        public static Site Host
        {
            get
            {
                if (host != null) return host;
                var output = AppDomain.CurrentDomain.BaseDirectory;
                var root = Path.Combine(TestDb.Folder, "site");
                Directory.CreateDirectory(Path.Combine(root, "bin"));
                Directory.CreateDirectory(Path.Combine(root, "App_Data"));
                File.Copy(Path.Combine(output, "site", "web.config"), Path.Combine(root, "web.config"));
                File.Copy(Path.Combine(output, "site", "App_Data", "settings.json"), Path.Combine(root, "App_Data", "settings.json"));
                foreach (var file in Directory.GetFiles(output, "*.dll*"))
                    File.Copy(file, Path.Combine(root, "bin", Path.GetFileName(file)));
                host = (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", root);
                host.Exec(File.ReadAllText(Path.Combine(output, "schema.sql")));
                return host;
            }
        }

        public override object InitializeLifetimeService() => null;

        /// <summary>Runs a test's static method in the site's domain, inside a request.</summary>
        public void Run(Action action)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("run", "", TextWriter.Null));
            try
            {
                action();
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>Runs SQL statements on the site's default database.</summary>
        public void Exec(string sql)
        {
            var dao = new YFDao();
            foreach (var statement in sql.Split(';'))
                if (statement.Trim().Length > 0 && dao.Exec(statement) < 0) throw new InvalidOperationException(dao.ErrorString);
        }

        /// <summary>The answer of the handler to a GET, or a POST when a body is given.</summary>
        public string Request(string page, string query, string body = null)
        {
            var output = new StringWriter();
            var context = new HttpContext(new Worker(page, query, output, body));
            HttpContext.Current = context;
            try
            {
                new UrlHandler().ProcessRequest(context);
                context.Response.Flush();
            }
            finally
            {
                HttpContext.Current = null;
            }
            return output.ToString();
        }

        class Worker : SimpleWorkerRequest
        {
            readonly byte[] body;

            public Worker(string page, string query, TextWriter output, string body) : base(page, query, output)
            {
                this.body = body == null ? null : Encoding.UTF8.GetBytes(body);
            }

            public override string GetHttpVerbName() => body == null ? "GET" : "POST";

            public override string GetKnownRequestHeader(int index)
            {
                if (body == null) return base.GetKnownRequestHeader(index);
                if (index == HeaderContentType) return "application/json";
                if (index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody() => body;

            public override bool IsEntireEntityBodyIsPreloaded() => true;
        }
    }
}
