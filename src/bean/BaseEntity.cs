/*
 * Maps a subclass onto a database table through reflection: the Table attribute on the runtime
 * type gives the table name and key rules, and Column attributes on its properties rename,
 * default, generate or exclude columns. GetPk and GenBean turn the entity into a key description
 * and a Record of column values, which Insert, Update and Delete pass to a dao. Each data method
 * uses the dao argument first, then the one held in mdao, and only then a new one from DaoSeesion,
 * which it closes itself. Update and Delete run inside a transaction, while Insert, Link and
 * Select do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using MidaLia.lang;
using MidaLia.dao;
using MidaLia.data;
using FieldInfo = MidaLia.dao.FieldInfo;

namespace MidaLia.bean
{
    public class BaseEntity
    {
        /// <summary>
        /// Fallback dao used when a method is called with none; set by the constructor or SetDao.
        /// This class never closes a dao held here, only one it created itself.
        /// </summary>
        private IDao mdao = null;

        public BaseEntity() { }

        public BaseEntity(YFDao _dao)
        {
            this.mdao = _dao;
        }

        public void SetDao(IDao _dao)
        {
            this.mdao = _dao;
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        public int Update()
        {
            return Update(null);
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        public int Update(IDao dao)
        {
            // Each guard returns -1 before any dao is touched, so -1 means either an unmapped
            // entity or a failed update.
            if (!HasAttributes()) return -1;
            string tablename = GetTableName();
            if (Strings.IsBlank(tablename)) return -1;
            FieldInfo pk = GetPk();
            if (pk == null) return -1;
            Record record = GenBean(SqlDataAction.Update);
            // The key value is read from its property (pk.Value), since the record may name it by
            // its column or, for AutoNum, leave it out; an entity whose key is null is never updated.
            if (pk.Value == null) return -1;
            // Marks ownership: only a dao created here is closed at the end, and a dao from the
            // caller or from mdao stays open.
            bool isLocalDao = false;
            if (dao == null)
            {
                if (mdao == null)
                {
                    isLocalDao = true;
                    dao = DaoSeesion.NewDao();
                }
                else
                {
                    dao = mdao;
                }
            }

            // DaoSeesion.NewDao can leave dao null; the method then returns -1 without opening a
            // transaction.
            if (dao == null) return -1;
            dao.BeginTran();
            // The SQL column comes from pk.Name, because a Column attribute may rename the key column.
            int changed = dao.Update(tablename, record, new Cnd(pk.Name, pk.Value.ToString()));
            // Any count above -1, zero rows included, is committed; only -1 rolls back.
            if (changed > -1) dao.CommitTran();
            else dao.Rollback();
            if (isLocalDao) dao.Close();
            return changed;
        }

        public int Delete()
        {
            return Delete(null);
        }

        public int Delete(IDao dao)
        {
            if (!HasAttributes()) return -1;
            string tablename = GetTableName();
            if (Strings.IsBlank(tablename)) return -1;
            FieldInfo pk = GetPk();
            // Without a key property or with a null key value nothing is deleted, so a condition
            // without a key is never sent.
            if (pk == null || pk.Value == null) return -1;
            bool isLocalDao = false;
            if (dao == null)
            {
                if (mdao == null)
                {
                    isLocalDao = true;
                    dao = DaoSeesion.NewDao();
                }
                else
                {
                    dao = mdao;
                }
            }

            if (dao == null) return -1;
            dao.BeginTran();
            // The condition uses the key's column name (pk.Name, which may differ from the
            // property name) and the value's string form, e.g. a key 7 on column user_id gives
            // user_id = "7".
            int changed = dao.Delete(tablename, new Cnd(pk.Name, pk.Value.ToString()));
            if (changed > -1) dao.CommitTran();
            else dao.Rollback();
            if (isLocalDao) dao.Close();
            return changed;
        }

        /// <summary>
        /// 获取全局的GenType
        /// </summary>
        public GenType GetGenType()
        {
            // Resolves the generation rule: the Table setting wins unless it is NoGen, then the
            // first non-NoGen Column.Gen in reflection order. Because Table.GenType defaults to
            // UUID, the property scan is reached only when a table sets NoGen explicitly.
            Table table = (Table)Attribute.GetCustomAttribute(GetType(), typeof(Table));
            if(table == null) return GenType.NoGen;
            if (table.GenType != GenType.NoGen) return table.GenType;
            PropertyInfo[] props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (PropertyInfo item in props)
            {
                Column column = (Column)Attribute.GetCustomAttribute(item, typeof(Column));
                if (column != null && column.Gen != GenType.NoGen) return column.Gen;
            }
            return GenType.NoGen;
        }

        public FieldInfo GetPk()
        {
            Table table = (Table)Attribute.GetCustomAttribute(GetType(), typeof(Table));
            if (table == null) return null;
            // Table.Pk defaults to "id", so this branch is taken unless Pk is set to null or
            // empty. The property lookup is case-sensitive, so with the default a property named
            // "Id" is not found and null is returned.
            if (Strings.HasValue(table.Pk))
            {
                PropertyInfo prop = GetType().GetProperty(table.Pk, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (prop == null) return null;
                FieldInfo fi = new FieldInfo();
                fi.OldName = table.Pk;
                fi.Name = table.Pk;
                // Gen starts from the table rule and is replaced by the key column's own Gen only
                // when that is above NoGen.
                fi.Gen = (int)table.GenType;
                MethodInfo getMethod = prop.GetGetMethod();
                // The value is read only through a public getter; a key with a non-public getter
                // keeps Value null, which makes Update and Delete return -1.
                if (getMethod != null && getMethod.IsPublic) fi.Value = getMethod.Invoke(this, null);
                Column c = (Column)Attribute.GetCustomAttribute(prop, typeof(Column));
                if (c == null) return fi;
                if (Strings.HasValue(c.Name)) fi.Name = c.Name;
                if (c.Gen > GenType.NoGen) fi.Gen = (int)c.Gen;
                return fi;
            }
            else
            {
                // Used only when Table.Pk is blank: the key is found among the properties by
                // Column.Pk or by the name "id".
                FieldInfo field = new FieldInfo();
                PropertyInfo[] props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (PropertyInfo item in props)
                {
                    string fieldinfoName = item.Name;
                    string fieldName = item.Name;
                    Column c = (Column)Attribute.GetCustomAttribute(item, typeof(Column));
                    if (c != null)
                    {
                        if (Strings.HasValue(c.Name)) fieldName = c.Name;
                        // The first property marked Pk returns at once; its column name is
                        // Column.Name when set, else the property name.
                        if (c.Pk)
                        {
                            field.Name = fieldName;
                            field.OldName = fieldinfoName;
                            field.Gen = (int)c.Gen;
                            MethodInfo getMethod = item.GetGetMethod();
                            if (getMethod != null && getMethod.IsPublic) field.Value = getMethod.Invoke(this, null);
                            return field;
                        }
                    }
                    // A property named "id" is the key only when no property is marked as key by
                    // Column; a marked key later in reflection order still wins.
                    if (Strings.IsBlank(field.Name) && fieldinfoName.ToLower() == "id")
                    {
                        field.OldName = fieldinfoName;
                        field.Name = fieldName;
                        field.Gen = (int)table.GenType;
                        MethodInfo getMethod = item.GetGetMethod();
                        if (getMethod != null && getMethod.IsPublic) field.Value = getMethod.Invoke(this, null);
                    }
                }
                // Neither a marked key nor an "id" property was found.
                if (Strings.IsBlank(field.Name)) return null;
                return field;
            }
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        public int Insert()
        {
            return Insert(null);
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        public int Insert(IDao dao)
        {
            // Unlike Update and Delete, no transaction is opened; the dao's return value is passed
            // back unchanged.
            if (!HasAttributes()) return -1;
            string tablename = GetTableName();
            if (Strings.IsBlank(tablename)) return -1;
            bool isLocalDao = false;
            if (dao == null)
            {
                if (mdao == null)
                {
                    isLocalDao = true;
                    dao = DaoSeesion.NewDao();
                }
                else
                {
                    dao = mdao;
                }
            }

            if (dao == null) return -1;
            // Generated values (UUID, DATE, TimeCode, the ID subquery) are filled in here, and
            // AutoNum columns are left out so the database assigns them.
            Record record = GenBean(SqlDataAction.Insert);
            int changed = dao.Insert(tablename, record);
            if (isLocalDao) dao.Close();
            return changed;
        }

        public List<T> Link<T>(params string[] fieldNames) where T : BaseEntity, new() 
        {
            return Link<T>(null, fieldNames);
        }

        public List<T> Link<T>(IDao dao, params string[] fieldNames) where T :BaseEntity, new()
        {
            // Returns null for no field names, before any dao is opened.
            if (fieldNames == null || fieldNames.Length < 1) return null;
            Record record = ToRecord();
            Cnd cnd = new Cnd();
            // Each name is looked up in this entity's Record from ToRecord and its value put into
            // the condition; for example Link<Item>("orderId") queries Item's table for rows whose
            // orderId equals this entity's orderId.
            fieldNames.ForEach(x => cnd.Put(x, record.Get(x)));
            bool isLocalDao = false;
            if (dao == null)
            {
                if (mdao == null)
                {
                    isLocalDao = true;
                    dao = DaoSeesion.NewDao();
                }
                else
                {
                    dao = mdao;
                }
            }

            if (dao == null) return null;
            // The table comes from the Table attribute on T, not on this entity.
            List<T> result = dao.Query<T>(BeanHelper.TableName(typeof(T)), cnd);
            if (isLocalDao) dao.Close();
            return result;
        }

        public List<T> Select<T>(Cnd cnd) where T : BaseEntity, new()
        {
            if (!HasAttributes()) return null;
            if (Strings.IsBlank(GetTableName())) return null;
            // The query runs only when no dao is held: it uses DaoSeesion.GetDao(), which is not
            // closed here, and an entity with a dao in mdao gets null.
            if (mdao == null)
            {
                // The SQL is "select " + the GetColumns list joined with commas + " from " + table
                // + " " + the condition's WHERE text; for example columns id,name on table user
                // give "select id,name from user " followed by cnd.GetWhere().
                return DaoSeesion.GetDao().Query<T>("select " + Core.ArrayToString(GetColumns(), ",", null) + " from " + GetTableName() + " " + (cnd == null ? "" : cnd.GetWhere()));
            }
            return null;
        }

        /// <summary>
        /// 转化为Record
        /// </summary>
        public Record ToRecord()
        {
            return Record.Parse(this);
        }

        /// <summary>
        /// 是否有设定Table属性
        /// </summary>
        public bool HasAttributes()
        {
            Table table = (Table)Attribute.GetCustomAttribute(GetType(), typeof(Table));
            if (table != null) return true;
            return false;
        }

        /// <summary>
        /// 获取表名
        /// </summary>
        public string GetTableName()
        {
            Table table = (Table)Attribute.GetCustomAttribute(GetType(), typeof(Table));
            return table?.TableName;
        }

        /// <summary>
        /// 获取所有字段
        /// </summary>
        public List<string> GetColumns()
        {
            // Returns null for an unmapped type; non-public properties are included just like
            // public ones.
            if (!HasAttributes()) return null;
            List<string> fields = new List<string>();
            PropertyInfo[] props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (PropertyInfo item in props)
            {
                string fieldName = item.Name;
                Column column = (Column)Attribute.GetCustomAttribute(item, typeof(Column));
                if (column != null)
                {
                    if (Strings.HasValue(column.Name)) fieldName = column.Name;
                    // Ext and ReadOnly columns are left out of the select list, while a property
                    // without a Column attribute is kept under its own name.
                    if (column.IsExt || column.ReadOnly) continue;
                }
                fields.Add(fieldName);
            }
            return fields;
        }

        /// <summary>
        /// 构建一个Bean
        /// </summary>
        public Record GenBean(SqlDataAction action)
        {
            // Builds the column-to-value Record used by Insert and Update; the action argument
            // does not change which columns are put.
            Record record = new Record();
            PropertyInfo[] props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (PropertyInfo item in props)
            {
                object value = null;
                string fieldName = item.Name;
                bool IsGen = true;
                MethodInfo info = item.GetGetMethod();
                // A property without a public getter is still put, with a null value, unless a
                // Column rule excludes it.
                if (info != null && info.IsPublic) value = info.Invoke(this, null);
                Column column = (Column)Attribute.GetCustomAttribute(item, typeof(Column));
                if (column != null)
                {
                    if (Strings.HasValue(column.Name)) fieldName = column.Name;
                    // The default is applied before generation, so a column with a Dvalue never
                    // gets a generated value.
                    if (column.Dvalue != null && value == null) value = column.Dvalue;
                    // Each generator fills only a null value, on updates as well as inserts; a
                    // DATE column that is null during Update receives DateTime.Now.
                    if (column.Gen != GenType.NoGen)
                    {
                        switch (column.Gen)
                        {
                            case GenType.ID:
                                // Puts a marker string holding a subquery for the column's maximum
                                // plus one, or 1 on an empty table through coalesce; e.g. column
                                // code on table t gives "{sql: '(select coalesce(Max(code),0)+1
                                // from t)'}".
                                value = value ?? ("{sql: '(select coalesce(Max(" + fieldName + "),0)+1 from " + GetTableName() + ")'}");
                                break;
                            case GenType.UUID: value = value ?? Core.UUID();
                                break;
                            case GenType.DATE: value = value ?? DateTime.Now;
                                break;
                            case GenType.TimeCode: value = value ?? Times.TimeCode();
                                break;
                            // AutoNum columns are not put at all, so the database supplies them.
                            case GenType.AutoNum: IsGen = false;
                                break;
                            case GenType.NoGen:
                            default:
                                break;
                        }
                    }
                    // Ext or ReadOnly drops the column after generation, so it never reaches
                    // insert or update.
                    if (column.IsExt || column.ReadOnly) IsGen = false;
                }
                if (IsGen) record.Put(fieldName, value);
            }
            return record;
        }
    }
}
