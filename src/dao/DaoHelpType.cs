/*
 * Enumerates four DaoHelp kinds, Table, Sql, Pro and Exec, numbered 0 to 3.
 */
using System.Data.Common;
using System.Data.SqlClient;
using MidaLia.bean;
using MidaLia.data;
using MidaLia.lang;
using MidaLia.web;

namespace MidaLia.dao
{
    public enum DaoHelpType
    {
        Table = 0,
        Sql = 1,
        Pro = 2,
        Exec = 3,
    }
}
