namespace MidaLia.dao
{
    /// <summary>
    /// 连接池中保持的数据源
    /// </summary>
    public class KeepDao
    {
        /// <summary>
        /// 保持的数据源
        /// </summary>
        public YFDao Dao { get; set; }
        /// <summary>
        /// 连接池是否可以关闭此数据源
        /// </summary>
        public bool IsAllowClose { get; set; }
        /// <summary>
        /// 连接池是否管理此数据源的事务(提交或回滚)
        /// </summary>
        public bool IsManageTran { get; set; }
        /// <summary>
        /// 加入连接池时的序号
        /// </summary>
        public int Sequence { get; set; }
        /// <summary>
        /// 正在进行的操作数
        /// </summary>
        public int Taken { get; private set; }

        /// <summary>
        /// 开始一个操作
        /// </summary>
        public void Take()
        {
            Taken++;
        }

        /// <summary>
        /// 结束一个操作
        /// </summary>
        public void Finish()
        {
            if (Taken > 0) Taken--;
        }
    }
}
