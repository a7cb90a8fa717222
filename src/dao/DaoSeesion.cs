using System.Collections.Generic;
using MidaLia.lang;

namespace MidaLia.dao
{
    /// <summary>
    /// dao工厂
    /// </summary>
    public class DaoSeesion
    {
        /// <summary>
        /// Private constructor; sessions are obtained only through the static GetDao and NewDao
        /// methods.
        /// </summary>
        private DaoSeesion()
        {
        }

        /// <summary>
        /// DAO会话
        /// </summary>
        public static YFDao dao = null;
        /// <summary>
        /// 数据库字典
        /// </summary>
        private static Dictionary<string, YFDao> daos = new Dictionary<string, YFDao>();
        /// <summary>
        /// 获取指定连接名称的数据库对话
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static YFDao GetDao(string name)
        {
            // Sessions are cached per connection name, so repeated calls with one name share one
            // YFDao and any transaction state it holds. The lock gives concurrent first calls one
            // YFDao.
            lock (daos)
            {
                if (daos.ContainsKey(name))
                {
                    return daos[name];
                }
                YFDao dao = new YFDao(name);
                daos[name] = dao;
                return dao;
            }
        }
        /// <summary>
        /// 获取默认连接数据库对话
        /// </summary>
        /// <returns></returns>
        public static YFDao GetDao()
        {
            // The default session is created lazily once and reused, and it is kept apart from the
            // named cache.
            if (dao == null)
            {
                dao = new YFDao();
            }
            return dao;
        }
        /// <summary>
        /// 获取一个新的数据库会话
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static YFDao NewDao(string key)
        {
            // A blank key falls back to the default connection, but unlike GetDao the result is
            // always a fresh, uncached session.
            if (Strings.IsBlank(key))
                return new YFDao();
            return new YFDao(key);
        }
        /// <summary>
        /// 获取一个新的数据库会话
        /// </summary>
        /// <returns></returns>
        public static YFDao NewDao()
        {
            return new YFDao();
        }
    }
}
