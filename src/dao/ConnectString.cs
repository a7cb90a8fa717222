/*
 * Builds an Oracle TCP connection string with a service name by filling placeholders in a template
 * from a DbInfo, returning an empty string when the info is null.
 */
using MidaLia.data;
using MidaLia.lang;
using System;

namespace MidaLia.dao
{
    public class ConnectString
    {
        public static string GetOracleConnectString(DbInfo info)
        {
            if (info == null)
                return "";
            string connectstr = "Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={host})(PORT={port})))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME={database})));User Id={username};Password={password};";
            // A port of zero or less falls back to 1521; the other values are inserted without any
            // quoting or escaping.
            connectstr = connectstr.Replace("{port}", info.Port <= 0 ? "1521" : info.Port.ToString());
            connectstr = connectstr.Replace("{host}", info.Server);
            connectstr = connectstr.Replace("{username}", info.Username);
            connectstr = connectstr.Replace("{password}", info.Password);
            connectstr = connectstr.Replace("{database}", info.Database);
            return connectstr;
        }
    }

}
