/*
 * Keeps the data sources opened for nested template work and decides which may be closed,
 * committed or rolled back. Each entry takes the pool's Sequence when added, and the pool never
 * changes that number itself, so a caller that raises it before nested work can later close only
 * what was added since. Commits wait until the pool's batch counter and every entry's counter are
 * zero.
 */
using System.Collections.Generic;
using System.Linq;
using MidaLia.lang;

namespace MidaLia.dao
{
    /// <summary>
    /// 数据源连接池: 在嵌套的模版操作之间保持数据源(每个连接一个)及其事务
    /// </summary>
    public class KeepDaoPool
    {
        readonly List<KeepDao> _keeps = new List<KeepDao>();
        /// <summary>
        /// Only set and read through SetActive and GetActive; closing an entry does not clear it.
        /// </summary>
        KeepDao _active;

        /// <summary>
        /// 序号,每次加入的数据源记录当前序号
        /// </summary>
        public int Sequence { get; set; }

        /// <summary>
        /// 正在进行的批量操作数,其间不提交事务
        /// </summary>
        public int Taken { get; private set; }

        public KeepDaoPool()
        {
        }

        /// <summary>
        /// 保持调用者的数据源,连接池不关闭它,也不提交或回滚它的事务
        /// </summary>
        /// <param name="dao"></param>
        public KeepDaoPool(YFDao dao)
        {
            // Both flags are false because the caller keeps ownership, so the pool never closes
            // this source, commits it or rolls it back.
            Put(new KeepDao() { Dao = dao, IsAllowClose = false, IsManageTran = false });
        }

        /// <summary>
        /// 按连接名称取得数据源,名称为空时为默认数据源
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public KeepDao Get(string conn)
        {
            // The first match in insertion order wins; with no match the result is null, which
            // GetDao passes on as a null dao.
            if (Strings.IsBlank(conn)) return _keeps.FirstOrDefault(x => x.Dao.IsDefaultDataBase());
            return _keeps.FirstOrDefault(x => x.Dao.MarkCode == conn);
        }

        public YFDao GetDao(string conn)
        {
            return Get(conn)?.Dao;
        }

        public KeepDaoPool Put(YFDao dao)
        {
            return Put(new KeepDao() { Dao = dao, IsAllowClose = true, IsManageTran = true });
        }

        public KeepDaoPool Put(KeepDao keepDao)
        {
            keepDao.Sequence = Sequence;
            _keeps.Add(keepDao);
            return this;
        }

        /// <summary>
        /// 开始一个批量操作
        /// </summary>
        public void Take()
        {
            Taken++;
        }

        /// <summary>
        /// 结束一个批量操作
        /// </summary>
        public void Finish()
        {
            if (Taken > 0) Taken--;
        }

        public void SetActive(KeepDao keepDao)
        {
            _active = keepDao;
        }

        public KeepDao GetActive()
        {
            return _active;
        }

        /// <summary>
        /// 关闭序号之后加入的数据源
        /// </summary>
        /// <param name="sequence"></param>
        public void AllCloseBySequence(int sequence)
        {
            // Strictly greater: with entries stamped 0, 1 and 2, sequence 1 closes only the one at
            // 2, if it is closable.
            Close(_keeps.Where(x => x.Sequence > sequence).ToList());
        }

        /// <summary>
        /// 关闭所有可关闭的数据源
        /// </summary>
        public void AllClose()
        {
            // Copied because Close removes from _keeps while walking the list it is given.
            Close(_keeps.ToList());
        }

        void Close(List<KeepDao> keeps)
        {
            foreach (var keep in keeps.Where(x => x.IsAllowClose))
            {
                keep.Dao.Close();
                _keeps.Remove(keep);
            }
        }

        /// <summary>
        /// 回滚所有管理的事务
        /// </summary>
        public void AllRollBack()
        {
            foreach (var keep in _keeps.Where(x => x.IsManageTran)) keep.Dao.Rollback();
        }

        /// <summary>
        /// 没有正在进行的操作或批量操作时提交所有管理的事务
        /// </summary>
        /// <returns></returns>
        public bool TryAllCommit()
        {
            // One open batch or one entry with an unfinished Take blocks the whole commit.
            if (Taken > 0 || _keeps.Any(x => x.Taken > 0)) return false;
            AllCommit();
            return true;
        }

        /// <summary>
        /// 提交所有管理的事务
        /// </summary>
        public void AllCommit()
        {
            foreach (var keep in _keeps.Where(x => x.IsManageTran)) keep.Dao.CommitTran();
        }
    }
}
