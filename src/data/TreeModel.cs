/*
 * Builds a parent/child tree from flat Records in RS, keyed by the values of the ID and Pid
 * fields. HandleData walks RS once and stores each node in idmap under its id. A node with a
 * parent is added to the parent's "children" list; if the parent has not been seen yet, a
 * placeholder holding only "children" is created, and the real parent adopts that list when it
 * arrives. The ids of nodes that have a parent go into deletes, so calling DeleteFreeChild
 * afterwards leaves only top-level entries in idmap. Match, Mount and PushBatch then reshape
 * idmap, and OrderByRaw or ConvertToRs read it out. RecurFromTable separately collects descendant
 * ids from a table into ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MidaLia.data;
using MidaLia.dao;
using MidaLia.lang;

namespace MidaLia.data
{
    public class TreeModel
    {
        public List<Record> RS { set; get; }= null;

        public string ID { set; get; } = "id";

        public string Pid { set; get; } = "pid";

        public Boolean Serialize { set; get; } = true;

        public Action<Record> Callback { set; get; } = null;

        /// <summary>
        /// Ids of nodes that were attached to a parent during HandleData; DeleteFreeChild removes
        /// them from idmap.
        /// </summary>
        private List<string> deletes = new List<string>();

        /// <summary>
        /// Accumulates across RecurFromTable calls until ClearIds or Reset.
        /// </summary>
        private List<string> ids = new List<string>();

        /// <summary>
        /// Maps each id value to its node Record, whose "children" entry holds a
        /// List&lt;Record&gt;.
        /// </summary>
        private Record idmap = new Record();

        public TreeModel()
        {
        }
        
        public TreeModel(List<Record> rs)
        {
            RS = rs;
        }

        public Record GetMap() { return idmap; }

        public List<string> GetIds() { return ids; }
        
        public List<string> GetDeletes() {return deletes; }

        public Record GetNode(string id) { if (idmap.ContainsKey(id)) return (Record)idmap[id]; else return null; }

        public void ClearIds() { ids.Clear(); }

        public void Reset()
        {
            RS = null; idmap = new Record();ID = "id";Pid = "pid";Serialize = true;Callback = null;
            deletes = new List<string>();ids = new List<string>();
        }

        /// <summary> 处理数据，转换并缓存 </summary>
        public void HandleData()
        {
            if (RS == null) return;
            if (Strings.isBlank(ID)) ID = "id";
            if (Strings.isBlank(Pid)) Pid = "pid";
            if (idmap == null) idmap = new Record();

            foreach (Record r in RS)
            {
                string pid = (string)r.Get(Pid); string id = (string)r.Get(ID);
                //将非空数据加到父节点的子节点记录中，然后把父节点返回存入缓存
                if (!Strings.isBlank(pid) && !pid.Equals("0"))
                {
                    if (idmap.Get(pid) == null)
                    {
                        Record node = new Record(); 
                        List<Record> child = new List<Record>();
                        child.Add(r);
                        node.Put("children", child);

                        //缓存到idmap
                        idmap.Put(pid, node);
                    }
                    else
                    {
                        Record node = (Record)idmap.Get(pid);
                        List<Record> child = (List<Record>)node.Get("children");
                        child.Add(r);
                        node.Put("children", child);

                        //缓存到idmap
                        idmap.Put(pid, node);
                    }

                    //产生待清理的节点
                    deletes.Add(id);
                }


                //当前节点
                if (idmap.Get(id) == null)
                {
                    //回调后，将当前节点塞入
                    if (Callback != null) { Callback(r); }
                    r.Put("children", new List<Record>());
                    idmap.Put(id, r);
                }
                else
                {
                    //将未遍历的子节点放入待遍历的子节点支持中, 然后将遍历的节点返回
                    r.Put("children", ((Record)idmap.Get(id)).Get("children"));
                    if (Callback != null) { Callback(r); }
                    idmap.Put(id, r);
                }
            }
        }

        /// <summary>
        /// 遍历对象，将非查询结果的节点清理掉
        /// </summary>
        /// <param name="matchrs">查询后的结果</param>
        public void Match(List<Record> matchrs)
        {
            if (matchrs == null || matchrs.Count < 1) return;
            Record dest = new Record();
            foreach (Record node in matchrs)
            {
                string id = (string)node.Get(ID);
                if (idmap.ContainsKey(id))
                {
                    dest.Put(id, idmap.Get(id));
                }
            }

            idmap = dest;
        }

        /// <summary>
        /// 删除游离节点
        /// </summary>
        public void DeleteFreeChild()
        {
            foreach(string id in deletes) idmap.Remove(id);
            deletes.Clear();
        }

        /// <summary>
        /// 按照查询结果进行排序
        /// </summary>
        /// <returns></returns>
        public List<Record> OrderByRaw()
        {
            if (RS == null) return null;
            else return RS.Select(m => (string)m.Get(ID)).Where(id => !String.IsNullOrEmpty(id) && idmap.ContainsKey(id)).Select(id => (Record)idmap.Get(id)).ToList();
        }
        
        /// <summary>
        /// 转换数据到rs
        /// </summary>
        /// <returns></returns>
        public List<Record> ConvertToRs()
        {
            return idmap.Keys.Select(key => (Record)idmap[key]).ToList();
        }
        
        /// <summary>
        /// For each key present in both maps, the other node's children are appended to this node's
        /// children; keys missing from idmap are ignored. With isChild false nothing changes.
        /// </summary>
        public void Mount(Record map,bool isChild)
        {
            foreach (string key in map.Keys)
            {
                Record val = (Record)map[key];
                if (idmap.ContainsKey(key))
                {
                    Record target = (Record)idmap.Get(key);
                    List<Record> whole = (List<Record>)target.Get("children");
                    if (isChild)
                    {
                        List<Record> child = (List<Record>)val.Get("children");
                        whole.AddRange(child);
                        target.Put("children", whole);
                        
                        idmap.Put(key, target);
                    }
                }
            }
        }

        /// <summary>
        /// 根据pid进行重整
        /// </summary>
        /// <param name="children"></param>
        public void PushBatch(List<Record> children)
        {
            if (children == null || children.Count < 1) return;
            foreach (Record r in children)
            {
                PushChildren((string)r.Get(Pid), r);
            }
        }
        
        /// <summary>
        /// A node whose parent id is not in idmap is dropped without error.
        /// </summary>
        public void PushChildren(string pid,Record node)
        {
            Record pnode = (Record)idmap.Get(pid);
            if (pnode == null) return;
            List<Record> child = (List<Record>)pnode.Get("children");
            if (child == null) child = new List<Record>();
            child.Add(node);
            pnode.Put("children", child);
            idmap.Put(pid, pnode);
        }
        
        public List<string> FetchTreeAttribute(Record node) { 
            List<string> rs = new List<string>();
            FetchTreeAttribute(rs,node,ID,null);
            return rs;
        }
        
        public List<string> FetchTreeAttribute(Record node,Func<Record,Boolean> fun)
        {
            List<string> rs = new List<string>();
            FetchTreeAttribute(rs, node, ID, fun);
            return rs;
        }

        public List<string> FetchTreeAttribute(Record node, string propName)
        {
            List<string> rs = new List<string>();
            FetchTreeAttribute(rs, node, propName, null);
            return rs;
        }
        
        /// <summary>
        /// One Record per visited node is added, holding the requested fields, or just ID when none
        /// are given. When fun rejects a node, an empty Record is still added and its children are
        /// still visited. Every node visited must have a "children" list, as HandleData provides.
        /// </summary>
        public void FetchTreeAttribute(List<Record> reList, Record record, Func<Record, Boolean> fun,params string[] propnames)
        {
            if (reList == null) return;
            if (record == null) return;
            if (propnames == null || propnames.Length == 0) propnames = new string[] { ID };

            Record r = new Record();
            foreach (string name in propnames)
            {
                if (fun == null) r.Put(name, record.Get(name));
                else { if (fun(record)) r.Put(name, record.Get(name)); }
            }
            reList.Add(r);
            List<Record> child = (List<Record>)record.Get("children");
            foreach (Record node in child)
            {
                FetchTreeAttribute(reList, node, fun, propnames);
            }
        }
        
        /// <summary>
        /// Visits a node before its children, depth first. For example, A with children B and C,
        /// where B has child D, gives A, B, D, C.
        /// </summary>
        public void FetchTreeAttribute(List<string> reList, Record record, string propname, Func<Record, Boolean> fun)
        {
            if (reList == null) return;
            if (record == null) return;
            if (Strings.IsBlank(propname)) propname = ID;
            if (fun == null) reList.Add(record.GetString(propname));
            else { if (fun(record)) reList.Add(record.GetString(propname)); }
            List<Record> child = (List<Record>)record.Get("children");
            foreach (Record node in child)
            {
                FetchTreeAttribute(reList, node, propname, fun);
            }
        }

        public void RecurFromTable(string pidval,string tableName, string cFieldName)
        {
            RecurFromTable(pidval, tableName, cFieldName, Pid, DaoSeesion.GetDao());
        }

        public void RecurFromTable(string pidval, string tableName)
        {
            RecurFromTable(pidval, tableName, ID, Pid, DaoSeesion.GetDao());
        }

        public void RecurFromTable(string pidval,string tableName,string cFieldName,string pFieldName,YFDao dao)
        {
            if (dao == null) dao = DaoSeesion.GetDao();
            if (Strings.IsBlank(cFieldName)) cFieldName = "id";
            if (Strings.IsBlank(pFieldName)) pFieldName = "pid";
            // Single quotes in the value are doubled before it is placed in the literal. Only rows
            // with IS_DELETED=0 are followed.
            string sqltext = "select "+cFieldName+" from " + tableName +" where "+pFieldName+"='"+(pidval ?? "").Replace("'", "''") +"' and IS_DELETED=0";

            List<Record> rs = dao.Query(sqltext);
            if (rs == null || rs.Count < 1) return;
            foreach (Record r in rs)
            {
                string id = (string)r[cFieldName];
                ids.Add(id);
                // Recurses depth first, so each child's whole subtree is added to ids before the
                // next sibling.
                RecurFromTable(id, tableName, cFieldName, pFieldName, dao);
            }
        }

        public static List<string> RecurFromTable(YFDao dao,string tableName, string pidval,string cFieldName, string pFieldName)
        {
            if (Strings.IsBlank(cFieldName)) cFieldName = "id";
            if (Strings.IsBlank(pFieldName)) pFieldName = "pid";
            // A fresh instance means the result holds only this walk's descendants. The starting
            // pidval itself is not included.
            TreeModel tm = new TreeModel();
            tm.RecurFromTable(pidval, tableName, cFieldName, pFieldName, dao);
            return tm.GetIds();
        }
    }




}
