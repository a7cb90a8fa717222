/*
 * Holds one database connection's settings and turns them into a provider connection string.
 * GetConnectionString starts from the Connection text. For each of Data Source, User ID, Password,
 * Database, Server and Port that has a value, it removes any existing key of that name with a
 * regular expression and appends the new pair, so separate fields override the raw string. For
 * Oracle without a Source, a TNS descriptor built from Server, Port and Database becomes the Data
 * Source, and those three are not written separately. Dialect exposes DbDialectType as a name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using MidaLia.json;
using MidaLia.lang;

namespace MidaLia.dao
{
    /// <summary>
    /// 数据库连接信息
    /// </summary>
    public class DbInfo
    {
        /// <summary>
        /// 连接名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 数据库类型
        /// </summary>
        public DbDialectType DbDialectType { get; set; }

        /// <summary>
        /// 连接字符串
        /// </summary>
        public string Connection { get; set; }

        /// <summary>
        /// 数据库名
        /// </summary>
        public string Database { get; set; }
        /// <summary>
        /// 驱动
        /// </summary>
        public string Driver { get; set; }

        public string Type { get; set; }
        private string dialect = null;

        public string Dialect
        {
            get
            {
                // With no name stored, the getter returns the enum's own member name, for example
                // "MYSQL".
                if (Strings.IsBlank(dialect))
                    return Enum.GetName(typeof(DbDialectType), this.DbDialectType);
                return dialect;
            }
            set
            {
                // Blank or unknown names are ignored and leave the type unchanged. A valid name in
                // any case, such as "mysql", sets DbDialectType and stores the canonical name
                // "MYSQL".
                if (Strings.IsBlank(value)) return;
                var type = DbDialectType.ORACLE;
                if (!Enum.TryParse(value, true, out type)) return;
                this.DbDialectType = type;
                dialect = Enum.GetName(typeof(DbDialectType), type);
            }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
        public string Source { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// 支持事务
        /// </summary>
        public bool SupportTran { get; set; } = true;
        /// <summary>
        /// 驱动工厂
        /// </summary>
        public DbProviderFactory ProviderFactory { get; set; } = null;
        /// <summary>
        /// 获取数据库连接信息
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString()
        {
            // Local copies let the Oracle branch blank Server, Database and Port for this string
            // without changing the properties.
            var server = Server;
            var database = Database;
            var port = Port;
            var source = Source;
            var connectionstring = "";
            if (this.DbDialectType == DbDialectType.ORACLE)
            {
                if (Strings.IsBlank(Source))
                {
                    source = "(DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST ={host})(PORT ={port})))(CONNECT_DATA = (SERVER = DEDICATED)(SERVICE_NAME ={database})))";
                    // Port 0 or below falls back to 1521. The blanked fields and port -1 then keep
                    // Database, Server and Port from being appended after the descriptor.
                    source = source.Replace("{port}", Port <= 0 ? "1521" : Port.ToString());
                    source = source.Replace("{host}", Server);
                    source = source.Replace("{database}", Database);
                    server = "";
                    database = "";
                    port = -1;
                }
            }
            if (!Strings.IsBlank(Connection))
                connectionstring = Connection;
            // A trailing ";" lets the key patterns below, which match up to the next ";", also
            // find the last key.
            if (Strings.HasValue(connectionstring) && !connectionstring.EndsWith(";"))
                connectionstring += ";";

            if (Strings.HasValue(source))
            {
                // The pattern is lazy, so it removes only up to the first ";": in "Data
                // Source=x;User ID=u;", only "Data Source=x;" goes.
                connectionstring = Regex.Replace(connectionstring, "data\\s*source\\s*=\\s*[\\s\\S]*?;", "", RegexOptions.IgnoreCase);
                connectionstring = connectionstring + "Data Source=" + source + ";";
            }
            if (Strings.HasValue(Username))
            {
                connectionstring = Regex.Replace(connectionstring, "User\\s*ID\\s*=\\s*[\\s\\S]*?;", "", RegexOptions.IgnoreCase);
                connectionstring = connectionstring + "User ID=" + Username + ";";
            }
            if (Strings.HasValue(Password))
            {
                connectionstring = Regex.Replace(connectionstring, "Password\\s*=\\s*[\\s\\S]*?;", "", RegexOptions.IgnoreCase);
                // A value of the form ["cipher"] or ["cipher","key"] is parsed as a JSON array and
                // handed to Strings.Decrypt with one or two arguments; elements past the second
                // are ignored. If the array is empty or does not parse, no Password key is
                // written, and any earlier one has already been removed.
                if (Password.StartsWith("[") && Password.EndsWith("]"))
                {
                    var vlist = Json.fromJson<List<string>>(Password);
                    if (vlist != null && vlist.Count > 0)
                    {
                        switch (vlist.Count)
                        {
                            case 1:
                                connectionstring += "Password=" + Strings.Decrypt(vlist[0]) + ";";
                                break;
                            case 2:
                                connectionstring += "Password=" + Strings.Decrypt(vlist[0], vlist[1]) + ";";
                                break;
                            default:
                                connectionstring += "Password=" + Strings.Decrypt(vlist[0], vlist[1]) + ";";
                                break;
                        }
                    }
                }
                else
                {
                    connectionstring = connectionstring + "Password=" + Password + ";";
                }
            }
            if (Strings.HasValue(database))
            {
                connectionstring = Regex.Replace(connectionstring, "database\\s*=\\s*[\\s\\S]*?;", "", RegexOptions.IgnoreCase);
                connectionstring = connectionstring + "Database=" + database + ";";
            }
            if (Strings.HasValue(server))
            {
                // Anchored at a key's start, so "(SERVER = DEDICATED)" inside an Oracle Data Source stays.
                connectionstring = Regex.Replace(connectionstring, "(?<=^|;)\\s*server\\s*=\\s*[\\s\\S]*?;", "", RegexOptions.IgnoreCase);
                connectionstring = connectionstring + "Server=" + server + ";";
            }
            // Port 0 or below writes no Port key.
            if (port > 0)
            {
                connectionstring = Regex.Replace(connectionstring, "(?<=^|;)\\s*port\\s*=\\s*[\\s\\S]*?;", "", RegexOptions.IgnoreCase);
                connectionstring = connectionstring + "Port=" + port.ToString() + ";";
            }
            return connectionstring;
        }
        public DbInfo()
        {

        }
    }
}
