/*
 * Declares the dialect, key-generation and field-type enums. Several names share a value:
 * SQLSERVER and MSSQL are 20, NUMBER, FLOAT and DOUBLE are 4, TEXT and CLOB are 5, and BLOB and
 * FILE are 6. GenType.AutoNum is -1, which OutJson writes as autonum.
 */
using MidaLia.lang;

namespace MidaLia.dao
{
    public enum DbDialectType
    {
        Default = 0,
        ORACLE = 10,
        SQLITE = 3,
        SQLSERVER = 20, MSSQL = 20, MYSQL = 11, H2 = 4, ACCESS = 21,
        OleDb = 500, ODBC=22,
        Firebird = 501, PostgreSql = 502, DB2 = 503, Informix = 504, SqlServerCe = 23,
        Excel = 5001, OTHER = 5002,
    }
    public enum GenType
    {
        NoGen = 0,
        UUID = 1,
        ID = 2,
        DATE = 3,
        TimeCode = 101,
        AutoNum = -1,
    }
    public enum FieldDataType
    {
        DEFAULT = 0,
        INT = 2,
        STRING = 1,
        NUMBER = 4,
        DATE = 3,
        TEXT = 5,
        BLOB = 6,
        FILE = 6,
        CLOB = 5,
        BOOL = 7,
        FLOAT = 4, DOUBLE = 4,
        VARCHAR2 = STRING, VARCHAR = STRING
    }
}
