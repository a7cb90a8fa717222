/*
 * Resolves, stores, scans and deletes attachment resources, and reads Excel sheets into records. A
 * DBResFile row says where a file lives through its storemedia: server, local, db, cloud, ftp or
 * web. GetResUrl turns such a row into a URL, copying the bytes into the tempUpFileDir cache
 * through ToTempFile, which reuses a DBTempFiles row with the same md5 rather than write again.
 * ToResFile, called by TempToRes, ScanLoadFiles and RepairRes, writes bytes to the medium a
 * DBResConfig names and falls back to keeping them in the row's filedata as "db". Methods that use
 * the database get a dao from DaoSeesion, and the tempUpFileDir and ServicePath settings are read
 * by several of them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using MidaLia.data;
using MidaLia.dao;
using MidaLia.entity;
using MidaLia.json;
using MidaLia.lang;
using MidaLia.net;
using MidaLia.store;
using MidaLia.tools;
using MidaLia.web;
using System.Text.RegularExpressions;

namespace MidaLia.action
{
    /// <summary>
    /// 附件资源管理
    /// </summary>
    public static class FilesAction
    {
        /// <summary>
        /// Option value for GetResUrl that rebuilds the cached copy even when a temp row with the
        /// same md5 already exists.
        /// </summary>
        public const int UPLOAD = 1;//强制上传
        public const int SWAPSTORE = 2;//强制交换存储
        #region 对外公开的方法
        /// <summary>
        /// 获取访问的资源地址
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        public static string GetResUrl(DBResFile res)
        {
            // Option 0 lets GetResUrl reuse a cached temp copy found by md5 before building a new
            // one.
            return GetResUrl(res, 0);
        }
        /// <summary>
        /// 获取资源访问路径
        /// </summary>
        /// <param name="res"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        public static string GetResUrl(DBResFile res, int option)
        {
            // A null resource gives an empty string, not an exception.
            if (res == null) return "";
            string resUrl = "";
            // The same dao is used inside the Refurbish closure, which runs synchronously below,
            // so closing it in finally happens only after all lookups are done.
            YFDao dao = DaoSeesion.NewDao();
            try
            {
                //1.如果是强制更新的情况
                Action Refurbish = () =>
                {
                    DBTempFiles tempFile = null;
                    // The config is looked up by the resource's resid; the server branch returns
                    // early when it is missing.
                    DBResConfig resConfig = dao.Fetch<DBResConfig>(res.resid);
                    // Builds the temp record template; its md5 lets ToTempFile find an existing
                    // cached copy, and savename is the resource filename, so a new copy is named
                    // after the resource.
                    Action NewTempFile = () =>
                    {
                        tempFile = new DBTempFiles()
                        {
                            md5 = res.md5,
                            savename = res.filename,
                            oldname = res.oldname,
                            creator = "sys",
                            createtime = DateTime.Now,
                            outtime = DateTime.Now,
                            updatetime = DateTime.Now,
                            isexist = 1
                        };
                    };
                    string rawUrl = HttpContext.Current.Request.RawUrl;
                    //进行强制更新操作
                    //调用文件适配器开始加入 
                    Receipt toTempFileReceipt = new Receipt(false);
                    //1.1 如果是本地
                    switch (res.storemedia)
                    {
                        // For server media no copy is made; the URL is ServicePath, the config
                        // dirpath and the filename joined by "/", e.g. "/res" + "img" + "a.png"
                        // gives "/res/img/a.png".
                        case "server":
                            if (Strings.IsBlank(res.resid)) return;
                            if (resConfig == null) return;
                            resUrl = Configs.GetString("ServicePath") + "/" + resConfig.dirpath + "/" + res.filename;
                            break;
                        // For local media the file at res.filepath is copied into the cache
                        // through the path overload of ToTempFile.
                        case "local":
                            //生成新的模板对象
                            NewTempFile();
                            //地址是工作目录,进行存储
                            toTempFileReceipt = ToTempFile(res.filepath, tempFile);
                            // The receipt's Data is either the existing temp row with the same md5
                            // or the newly saved template, and the URL uses that row's savename.
                            tempFile = (DBTempFiles)toTempFileReceipt.Data;
                            if (toTempFileReceipt.IsSuccess())
                                resUrl = Configs.GetString("tempUpFileDir") + "/" + tempFile.savename;
                            break;
                        // For db media the bytes held in the row are written out through the byte
                        // overload, which saves them under the template's savename, i.e.
                        // res.filename.
                        case "db":
                            //生成新的模板对象
                            NewTempFile();
                            toTempFileReceipt = ToTempFile(res.filedata, tempFile);
                            tempFile = (DBTempFiles)toTempFileReceipt.Data;
                            if (toTempFileReceipt.IsSuccess())
                                resUrl = Configs.GetString("tempUpFileDir") + "/" + res.filename;
                            break;
                        // Cloud files are not cached; the URL is the StoreQiNiu download URL for
                        // the filename.
                        case "cloud":
                            StoreQiNiu qn = new StoreQiNiu();
                            resUrl = qn.GetDownUrl(res.filename);
                            break;
                        // FTP connection values come from the JSON held in resConfig.param; the
                        // downloaded bytes then take the same route as db media.
                        case "ftp":
                            Record ftpObj = Json.fromJson<Record>(resConfig.param);
                            if (ftpObj == null) return;
                            string host = ftpObj.GetString("server,url", true);
                            string userName = ftpObj.GetString("usename", true);
                            string pwd = ftpObj.GetString("password", true);
                            WebFtp ftp = new WebFtp(host, ftpObj.GetString("dir,path,uri", true), userName, pwd);
                            //生成新的模板对象
                            NewTempFile();
                            //先获取ftp文件的数据
                            toTempFileReceipt = ToTempFile(ftp.Download(res.filename), tempFile);
                            tempFile = (DBTempFiles)toTempFileReceipt.Data;
                            if (toTempFileReceipt.IsSuccess()) resUrl = Configs.GetString("tempUpFileDir") + "/" + res.filename;
                            break;
                        // Any other storemedia value leaves the URL empty.
                        default:
                            return;
                    }
                };
                //2.如果非强制更新,则先读取临时文件表,如果临时文件表存在数据,则直接返回
                if (option == 0)
                {
                    DBTempFiles dbTempFile = dao.Fetch<DBTempFiles>(res.md5, "md5");
                    if (dbTempFile != null)
                        resUrl = Configs.GetString("tempUpFileDir") + "/" + dbTempFile.savename;
                    //没有文件,则更新文件
                    else Refurbish();
                }
                //3.如果属于强制更新文件,则进行更新资源文件
                else if (option == FilesAction.UPLOAD)
                    Refurbish();
            }
            finally
            {
                // The dao is closed even when Refurbish throws; with no catch block the exception
                // still reaches the caller.
                dao.Close();
            }
            return resUrl;
        }
        /// <summary>
        /// 将文件数据存储到缓存中
        /// </summary>
        /// <param name="fileData"></param>
        public static Receipt ToTempFile(byte[] fileData, object info)
        {
            // The receipt starts as failed, and its Result flag later tells whether the md5 lookup
            // already satisfied the request.
            Receipt result = new Receipt(false);
            // Null or zero-length data fails at once without touching disk or database.
            if (fileData == null || fileData.Length < 1) return result.Error("文件不存在");
            //获取缓存地址
            string tempPath = Configs.GetString("tempUpFileDir");
            // A blank cache directory setting returns the failed receipt with no message.
            if (Strings.IsBlank(tempPath)) return result;
            DBTempFiles tempInfo = new DBTempFiles();
            // The info object's matching properties are copied onto a fresh record; when Parse
            // yields null nothing is copied, savename stays blank and the next check rejects the
            // call.
            Record.Parse(info)?.CopyTo(tempInfo);
            if (Strings.IsBlank(tempInfo.savename)) return result.Error("保存的文件名不能为空");
            YFDao dao = DaoSeesion.NewDao();
            try
            {
                tempPath = Files.RepairPath(tempPath);
                // Deduplication by md5: a stored temp row with the same hash is returned as is and
                // no bytes are written.
                if (Strings.HasValue(tempInfo.md5))
                {
                    DBTempFiles dbTempFile = dao.Fetch<DBTempFiles>(tempInfo.md5, "md5");
                    if (dbTempFile != null)
                    {
                        tempInfo = dbTempFile;
                        dao.Close();
                        result.Ok(tempInfo);
                    }
                }
                // Only reached with a false Result when no md5 match was found or no md5 was
                // given.
                if (!result.Result)
                {
                    if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
                    // The bytes go to the cache directory under savename, joined with a backslash;
                    // WriteAllBytes replaces any file already there.
                    File.WriteAllBytes(tempPath + "\\" + tempInfo.savename, fileData);
                    tempInfo.filepath = tempPath + "\\" + tempInfo.savename;
                    //保存数据库
                    dao.Save(tempInfo);
                    result.Ok(tempInfo);
                }

            }
            catch (Exception) { result.Error("发生了异常"); }
            finally { dao.Close(); }
            return result;
        }
        /// <summary>
        /// 把文件移动到了缓存区
        /// </summary>
        /// <param name="info"></param>
        public static Receipt ToTempFile(string filepath, object info)
        {
            Receipt result = new Receipt(false);
            // A source path that does not exist fails before any config or database access.
            if (!Files.IsExistFile(filepath)) return result.Error("文件不存在");
            DBTempFiles obj = new DBTempFiles();
            Record.Parse(info).CopyTo(obj);
            //获取缓存的地址
            //获取缓存地址
            string tempPath = Configs.GetString("tempUpFileDir");
            if (Strings.IsBlank(tempPath)) return result;
            YFDao dao = DaoSeesion.NewDao();
            try
            {
                tempPath = Files.RepairPath(tempPath);
                //1.先判断文件是否已存在了
                if (Strings.HasValue(obj.md5))
                {
                    DBTempFiles dbTempFile = dao.Fetch<DBTempFiles>(obj.md5, "md5");
                    if (dbTempFile != null)
                    {
                        obj = dbTempFile;
                        dao.Close();
                        result.Ok(obj);
                    }
                }
                //2.如果最终还未存在.则进行创建处理
                if (!result.Result)
                {
                    if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
                    // The copy keeps the source file's own name and overwrites an existing file,
                    // so the saved filepath follows the source name while savename keeps whatever
                    // info supplied.
                    File.Copy(filepath, tempPath + "\\" + Path.GetFileName(filepath), true);
                    obj.filepath = tempPath + "\\" + Path.GetFileName(filepath);
                    //保存数据库
                    dao.Save(obj);
                    result.Ok(obj);
                }
            }
            catch (Exception) { result.Error(); }
            finally { dao.Close(); }
            return result;
        }
        /// <summary>
        /// 创建资源文件
        /// </summary>
        /// <param name="sourceData">任意对象</param>
        /// <param name="resConfig">资源配置信息</param>
        /// <param name="resfile">资源对象</param>
        /// <returns></returns>
        public static Task<Receipt> ToResFile(object sourceData, DBResConfig resConfig, DBResFile resfile)
        {
            //1.判断
            if (sourceData == null) return null;
            //1.1获取文件数据
            byte[] tempFileData = null;
            //1.2 把对象转行为  TempFileObj
            DBTempFiles source = new DBTempFiles();
            //1.3 如果对象是一个二进制.则转换为二进制文件
            if (sourceData is Byte[])
            {
                // A byte array is used directly as the file data; any other object has its
                // matching properties copied, e.g. a DBTempFiles row or a Record with a fileData
                // key.
                source.fileData = (byte[])sourceData;
            }
            else
                Record.Parse(sourceData)?.CopyTo(source);
            //获取文件
            if (resfile == null) resfile = new DBResFile();
            //存放的目标位置
            string targetPath = "";
            // Bytes already in memory take priority; only when none are given is the file at
            // source.filepath read.
            if (source.fileData != null && source.fileData.Length > 0)
            {
                tempFileData = source.fileData;
            }
            else
            {
                tempFileData = Files.GetFileBytes(source.filepath);
            }
            // The storing runs on the thread pool; callers block on Result or WaitAny when they
            // need it finished.
            return Task.Factory.StartNew(() =>
            {
                YFDao dao = DaoSeesion.NewDao();
                // filelevel defaults to 1 when zero or negative; the following ?? lines only fill
                // values the caller left null.
                resfile.filelevel = resfile.filelevel <= 0 ? 1 : resfile.filelevel;
                // The suffix comes from the source path's extension, e.g. "c:\\tmp\\a.png" gives
                // ".png".
                resfile.suffix = resfile.suffix ?? Path.GetExtension(source.filepath);
                // storemedia is always taken from the config, though saveDB below may later change
                // it to "db".
                resfile.storemedia = resConfig.storemedia;
                resfile.resid = resfile.resid ?? resConfig.id;
                resfile.version = resfile.version ?? resConfig.version;
                resfile.filename = resfile.filename ?? source.savename;
                resfile.oldname = resfile.oldname ?? source.oldname;
                resfile.md5 = resfile.md5 ?? source.md5;
                // saveDB keeps the bytes in the row as "db" media and clears version; because
                // scans select rows whose version differs from the config's, the row is picked up
                // and re-stored on a later scan.
                Action saveDB = () =>
                {
                    resfile.version = "";
                    resfile.filedata = tempFileData;
                    resfile.storemedia = "db";
                };
                switch (resConfig.storemedia)
                {
                    case "server":
                        // Server target is ServicePath, dirpath and filename joined by
                        // backslashes, while filepath keeps only dirpath\filename, which readers
                        // prefix with ServicePath again.
                        targetPath = Files.RepairPath(Configs.GetString("ServicePath")) + "\\" + resConfig.dirpath + "\\" + resfile.filename;
                        // If the directory cannot be created the bytes go to the row; the
                        // existence check after writing is a second fallback when the write itself
                        // did not produce a file.
                        if (!Files.CreateDirectory(Path.GetDirectoryName(targetPath)))
                        {
                            saveDB();
                        }
                        Files.CreateFile(targetPath, tempFileData);
                        if (!File.Exists(targetPath))
                        {
                            saveDB();
                        }
                        resfile.filepath = resConfig.dirpath + "\\" + resfile.filename;
                        break;
                    case "local":
                        // Local media uses the config dirpath as given, and filepath stores the
                        // full target path.
                        targetPath = resConfig.dirpath + "\\" + resfile.filename;
                        if (!Files.CreateDirectory(Path.GetDirectoryName(targetPath)))
                        {
                            saveDB();
                        }
                        Files.CreateFile(targetPath, tempFileData);
                        if (!File.Exists(targetPath))
                        {
                            saveDB();
                        }
                        resfile.filepath = targetPath;
                        break;
                    // The bytes are uploaded from a memory stream; a failed upload falls back to
                    // keeping them in the row, and filepath is left as it was.
                    case "cloud":
                        //把文件数据上传到云
                        StoreQiNiu qn = new StoreQiNiu();
                        Stream sm = new MemoryStream(tempFileData);
                        if (!qn.Upload(sm, resfile.filename))
                        {
                            saveDB();
                        }
                        sm.Close();
                        break;
                    // db media simply keeps the bytes in the row.
                    case "db":
                        resfile.filedata = tempFileData;
                        break;
                    case "web":
                        // UploadToWebService applies its own db fallback on a missing URL or HTTP
                        // failure; its returned Receipt is not inspected here.
                        UploadToWebService(tempFileData, resfile, resConfig);
                        break;
                    case "ftp":
                        // Blank FTP settings, or a missing host, user or password, send the bytes
                        // to the row instead of to the server.
                        if (Strings.IsBlank(resConfig.param))//如果为空,则文件直接存到数据中
                        {
                            saveDB();
                            break;
                        }
                        else
                        {
                            Record extObj = Json.fromJson<Record>(resConfig.param);
                            string host = extObj.GetString("server,url", true);
                            string userName = extObj.GetString("usename", true);
                            string pwd = extObj.GetString("password", true);
                            //1.ftp参数不完整,则文件直接存到数据中
                            if (Strings.IsBlank(host) || Strings.IsBlank(userName) || Strings.IsBlank(pwd))
                            {
                                saveDB();
                                break;
                            }
                            WebFtp ftp = new WebFtp(host, extObj.GetString("dir,path,uri", true), userName, pwd);
                            // A failed FTP upload also falls back to keeping the bytes in the row.
                            if (!ftp.Upload(tempFileData, resfile.filename)) saveDB();
                        }
                        break;
                }
                //如开启了二进制配置缓存
                if (resConfig.isbtye == 1) resfile.filedata = tempFileData;
                //如果开启了base64
                if (resConfig.isbase64 == 1) resfile.base64 = Convert.ToBase64String(tempFileData);
                //2.保存资源文件
                int state = -1;
                // Rows flagged IsNew or without an id are inserted, others updated; TempToRes
                // marks new rows with a fresh UUID and IsNew.
                if (resfile.IsNew || Strings.IsBlank(resfile.id))
                    state = dao.Insert(resfile);
                else state = dao.Update(resfile);
                // A result below 1 means no row was written and yields the save failure message.
                if (state < 1) return new Receipt(false, "数据保存失败");
                dao.Close();
                return new Receipt();
            });
        }
        /// <summary>
        /// 把临时区的文件存储到资源中
        /// </summary>
        /// <param name="tempCnd"></param>
        /// <param name="configCnd"></param>
        /// <param name="resCnd"></param>
        /// <param name="callback">文件对象创建时的回调函数</param>
        /// <returns></returns>
        public static Receipt TempToRes(string tempCnd, string configCnd, string resCnd, Action<DBTempFiles, DBResFile> callback)
        {
            //1.新创建文件存储
            Func<Receipt> func = () =>
            {
                // Each condition string is passed straight into a Cnd to select the config, the
                // temp row and, optionally, an existing resource.
                YFDao dao = DaoSeesion.NewDao((string)null);
                try
                {
                    var conf = dao.Fetch<DBResConfig>(new Cnd(configCnd));
                    if (conf == null) return new Receipt(false);
                    var tmp_file = dao.Fetch<DBTempFiles>(new Cnd(tempCnd));
                    if (tmp_file == null) return new Receipt(false, "缓存文件不存在");
                    // When the cached file is gone from disk the temp row is marked isexist = 0
                    // and saved before failing.
                    if (!File.Exists(tmp_file.filepath))
                    {
                        tmp_file.isexist = 0;
                        dao.Save(tmp_file);
                        return new Receipt(false, "缓存文件不存在");
                    }
                    DBResFile res_file = null;
                    // With resCnd the existing resource is updated; without it a new one is
                    // created with a UUID, IsNew set so ToResFile inserts it, and the temp file's
                    // original name.
                    if (Strings.HasValue(resCnd))
                        res_file = dao.Fetch<DBResFile>(new Cnd(resCnd));
                    else res_file = new DBResFile() { id = Core.UUID(), IsNew = true,oldname=tmp_file.oldname };
                    // The callback can change either object before storing, e.g. set the resource
                    // filename, which ToResFile keeps because it only fills nulls.
                    if (callback!=null) callback(tmp_file, res_file);
                    // The temp row is not a byte array, so ToResFile copies its fields and reads
                    // the bytes from its filepath.
                    var task = ToResFile(tmp_file, conf, res_file);
                    // Blocking here keeps this dao open until the inner save finishes.
                    return task.Result;
                }
                catch
                {
                    // Exceptions, including those rethrown from the inner task's Result, become
                    // the generic failure receipt.
                    return new Receipt(false, "发生异常");
                }
                finally
                {
                    dao.Close();
                }
            };
            Task<Receipt> resultTask = Task.Factory.StartNew(func);
            // The outer task is awaited at once through Result, so the method is synchronous for
            // its caller.
            return resultTask.Result;
        }
        /// <summary>
        /// 如果是将文件存储到web对象上.此时需要特殊处理.存储失败则不允许
        /// </summary>
        /// <param name="tempFileData"></param>
        /// <param name="resfile"></param>
        /// <param name="resConfig"></param>
        /// <returns></returns>
        public static Receipt UploadToWebService(byte[] tempFileData, DBResFile resfile, DBResConfig resConfig)
        {
            // The function runs inline and always returns a successful receipt; a failed upload
            // shows only as the resource switching to "db" media.
            Func<Receipt> fun = () =>
            {
                MemoryStream ms = new MemoryStream(tempFileData);
                //服务端路径
                HttpClient httpc = new HttpClient();
                //上传文件
                using (MultipartFormDataContent content = new MultipartFormDataContent())
                {
                    //文件数据存储的字段
                    string dataField = "";
                    //文件上传的地址
                    string uploadUrl = "";
                    //文件上传保存后返回的结果字段
                    string resultField = "";
                    //1.解析 resConfig.param 对象
                    //如果是复杂配置
                    if (resConfig.param.StartsWith("{") && resConfig.param.EndsWith("}"))
                    {
                        Record cnfObj = Json.fromJson<Record>(resConfig.param);
                        foreach (string key in cnfObj.Keys)
                        {
                            string val = cnfObj.GetString(key);
                            if (key == "url")
                            {
                                uploadUrl = val;
                            }
                            else if (key == "result")
                            {
                                resultField = val;
                            }
                            else if (val == "?") dataField = key;
                            else content.Add(new StringContent(val), key);
                        }
                    }
                    else
                        dataField = resConfig.param;
                    // The multipart part carries the resource filename as its file name.
                    content.Add(new StreamContent(ms), dataField, resfile.filename);
                    // With no endpoint the resource gets the same db fallback ToResFile uses, with
                    // cleared version and bytes kept in the row.
                    if (string.IsNullOrEmpty(uploadUrl))
                    {
                        resfile.version = "";
                        resfile.filedata = tempFileData;
                        resfile.storemedia = "db";
                    }
                    else
                    {
                        // The post is awaited synchronously through Result.
                        Task<HttpResponseMessage> task = httpc.PostAsync(uploadUrl, content);
                        if (!task.Result.IsSuccessStatusCode)
                        {
                            resfile.version = "";
                            resfile.filedata = tempFileData;
                            resfile.storemedia = "db";
                        }
                        else
                        {
                            //2.如果未指定结果字段,则设置为返回结果
                            if (Strings.IsBlank(resultField))
                                resfile.filepath = task.Result.Content.ReadAsStringAsync().Result;
                            else
                            {
                                string result = task.Result.Content.ReadAsStringAsync().Result;
                                // With a result field only the value Strings.FindNode finds under
                                // that name is stored.
                                resfile.filepath = Strings.FindNode(result, resultField);
                            }
                        }
                    }
                    ms.Close();
                    ms.Dispose();
                }
                return new Receipt();
            };
            return fun();
        }
        /// <summary>
        /// 主要用于资源配置的自动扫描更新
        /// </summary>
        public static Task ScanLoadFiles(string resid)
        {
            // The returned task is created but not started, so the caller must call Start before
            // any scanning happens.
            return new Task(() =>
            {
                YFDao dao = DaoSeesion.NewDao((string)null);
                // Only shared configs are scanned, optionally narrowed to one id with single
                // quotes doubled inside the literal.
                string confstr = "select * from sys_res_config where isshare=1";
                if (!string.IsNullOrEmpty(resid))
                    confstr += " and id='" + resid.Replace("'", "''") + "'";
                var conflist = dao.Query(confstr);
                if (conflist == null) return;
                foreach (Record rd in conflist)
                {
                    DBResConfig resConfig = Core.ToClass<DBResConfig>(rd);
                    //1.找到需要预加载的配置
                    if (resConfig.isautoscan == 1)
                    {
                        //1.1如果目标为服务端
                        string filepath = rd.GetString("dirpath");
                        //只有自动扫描开启并且目标目录不为空时才进行自动扫描配置项下的目录文件
                        if (!string.IsNullOrEmpty(filepath))
                        {
                            //1.开始同步目录下的结构,避免有些文件和文件夹时通过FTP上传方式导致
                            //文件数据库中无文件数据的情况
                            if (rd.GetString("storemedia").Equals("server"))
                                filepath = Files.RepairPath(Configs.GetString("ServicePath")) + "\\" + filepath;
                            //非法路径则不扫描
                            if (Directory.Exists(filepath))
                            {
                                //1.1.1 扫描目录下所有的文件
                                //1.1.2.把存在本地但在数据库中不存在的文件数据加入到资源库中
                                string[] files = Directory.GetFiles(filepath);
                                foreach (var file in files)
                                {
                                    FileInfo fi = new FileInfo(file);
                                    //先获取文件md5值
                                    string md5 = Files.GetMD5File(file);
                                    // A file counts as known when a row with the same md5 exists
                                    // under this config, so renamed copies are not added twice,
                                    // while the same content under another config is.
                                    int count = dao.Count("sys_res_files", "md5='" + md5 + "' and resid='" + rd.GetString("id") + "'");
                                    if (count == 0)
                                    {
                                        // New files are registered as local media with their full
                                        // path, size and bytes.
                                        DBResFile resfile = new DBResFile();
                                        resfile.resid = rd.GetString("id");
                                        resfile.oldname = fi.Name;
                                        resfile.filename = fi.Name;
                                        resfile.filepath = file;
                                        resfile.storemedia = "local";
                                        resfile.filelevel = 1;
                                        resfile.id = Core.UUID();
                                        resfile.suffix = fi.Extension;
                                        resfile.filesize = string.Format("{0}", fi.Length);
                                        resfile.md5 = md5;
                                        resfile.filedata = Files.GetFileBytes(file);
                                        dao.Insert(resfile);
                                    }
                                }
                                //1.2 本地下所有的文件目录
                                string[] dirs = Directory.GetDirectories(filepath);
                                foreach (var dir in dirs)
                                {
                                    DirectoryInfo fi = new DirectoryInfo(dir);
                                    //先判断目录是否存在
                                    int count = dao.Count("sys_res_files", "suffix='dir' and resid='"
                                        + rd.GetString("id") + "' and filename='" + fi.Name.Replace("'", "''") + "'");
                                    if (count == 0)
                                    {
                                        DBResFile resfile = new DBResFile();
                                        resfile.resid = rd.GetString("id");
                                        resfile.oldname = fi.Name;
                                        resfile.filename = fi.Name;
                                        resfile.filepath = dir;
                                        resfile.storemedia = "local";
                                        resfile.filelevel = 1;
                                        resfile.id = Core.UUID();
                                        resfile.suffix = "dir";
                                        resfile.filesize = "0";
                                        dao.Insert(resfile);
                                    }
                                }
                            }
                        }
                        //主要监测非存储到实体库中的文件是否已不存在,及更新文件特殊处理问题
                        //2.参数重构
                        //1.2扫描资源对象下是否存在无效文件或网络路径失效
                        List<Record> reslist = dao.Select("sys_res_files", new Cnd().Put("resid", rd.GetString("id")).Put("version <> '" + rd.GetString("version") + "'").Put("suffix <> 'dir'"));
                        if (reslist == null) continue;
                        reslist.ForEach(file=> {
                            DBResFile resfile = Core.ToClass<DBResFile>(file);
                            string storemedia = file.GetString("storemedia");
                            string accessPath = "";
                            // Each case finds the path the bytes can be read from; local and
                            // server rows whose file is missing are marked "lost".
                            switch (storemedia)
                            {
                                case "local":
                                    if (!Files.IsExist(file.GetString("filepath"))) resfile.status = "lost";
                                    accessPath = file.GetString("filepath");
                                    break;
                                case "server":
                                    if (!Files.IsExist(Configs.GetString("ServicePath") + "/" + file.GetString("filepath"))) resfile.status = "lost";
                                    accessPath = Configs.GetString("ServicePath") + "/" + file.GetString("filepath");
                                    break;
                                case "cloud":
                                    StoreQiNiu qn = new StoreQiNiu();
                                    accessPath = qn.GetDownUrl(resfile.filename);
                                    break;
                                case "web":
                                    // Web media uses the stored response path when present,
                                    // otherwise prefixpath and filename.
                                    accessPath = string.IsNullOrEmpty(resfile.filepath) ? resConfig.prefixpath + "/" + resfile.filename : resfile.filepath;
                                    break;
                                case "db":
                                    break;
                                default:
                                    accessPath = file.GetString("filepath");
                                    break;
                            }
                            //如果存储的媒介发生了改变,如从cloud变为了local,则需要进行资源之间的交换,此时需要调用ToResFile()方法
                            //重新保持文件数据到新的位置.如果数据库存在文件数据,则直接调用ToResFile()方法,否则直接读取资源中的文件数据出来
                            if (resfile.storemedia != resConfig.storemedia)
                            {
                                DBTempFiles tmp = new DBTempFiles()
                                {
                                    oldname = resfile.oldname,
                                    filepath = resfile.filepath,
                                    savename = resfile.filename,
                                };
                                Record info = Record.Parse(tmp);
                                if (resfile.filedata != null)
                                {
                                    info.Put("fileData", resfile.filedata);
                                }
                                // The swap finishes before this loop changes and saves the same record.
                                Task.WaitAny(ToResFile(info, resConfig, resfile));
                            }
                            //如果是二进制数据需保存或转换为base64,如果物理地址未存在文件数据,则强制更新一次文件
                            if (rd.GetInt("isbtye") == 1)
                            {
                                resfile.filedata = Files.GetFileBytes(accessPath);
                            }
                            if (rd.GetInt("isbase64") == 1)
                            {
                                // Base64 needs bytes, so they are read from accessPath when the
                                // row holds none; an empty read leaves base64 unchanged.
                                if (resfile.filedata == null || resfile.filedata.Length < 1) resfile.filedata = Files.GetFileBytes(accessPath);
                                if (resfile.filedata != null && resfile.filedata.Length > 0)
                                {
                                    resfile.base64 = Convert.ToBase64String(resfile.filedata);
                                }
                            }
                            // Stamping the config's version keeps the row out of the next scan
                            // until the config version changes.
                            resfile.version = rd.GetString("version");
                            dao.Save(resfile);
                        });
                    }
                }
                dao.Close();
            });
        }
        /// <summary>
        /// 维护资源，确保每个资源均存在，完整
        /// </summary>
        /// <param name="resConfig"></param>
        /// <returns></returns>
        public static Receipt RepairRes(DBResConfig resConfig)
        {
            YFDao dao= DaoSeesion.GetDao();
            List<Record> reslist = dao.Select("sys_res_files", new Cnd().Put("resid", resConfig.id).Put("version <> '" + resConfig.version + "'").Put("suffix <> 'dir'"));
            
            // A null selection returns success without doing anything.
            if (reslist == null) return new Receipt();
            reslist.ForEach(file => {
                DBResFile resfile = Core.ToClass<DBResFile>(file);
                string storemedia = file.GetString("storemedia");
                string accessPath = "";
                switch (storemedia)
                {
                    case "local":
                        if (!Files.IsExist(file.GetString("filepath"))) { resfile.status = "lost"; }
                        // A blank status becomes "normal"; a status already set, such as an
                        // earlier "lost", stays as it was even when the file exists.
                        if (Strings.IsBlank(resfile.status)) resfile.status = "normal";
                        accessPath = file.GetString("filepath");
                        break;
                    case "server":
                        if (!Files.IsExist(Configs.GetString("ServicePath") + "/" + file.GetString("filepath"))) { resfile.status = "lost"; }
                        if (Strings.IsBlank(resfile.status)) resfile.status = "normal";
                        accessPath = Configs.GetString("ServicePath") + "/" + file.GetString("filepath");
                        break;
                    case "cloud":
                        StoreQiNiu qn = new StoreQiNiu();
                        accessPath = qn.GetDownUrl(resfile.filename);
                        break;
                    case "web":
                        accessPath = string.IsNullOrEmpty(resfile.filepath) ? resConfig.prefixpath + "/" + resfile.filename : resfile.filepath;
                        break;
                    case "db":break;
                    default:
                        accessPath = file.GetString("filepath");
                        break;
                }
                //如果存储的媒介发生了改变,如从cloud变为了local,则需要进行资源之间的交换,此时需要调用ToResFile()方法
                //重新保持文件数据到新的位置.如果数据库存在文件数据,则直接调用ToResFile()方法,否则直接读取资源中的文件数据出来
                if (resfile.storemedia != resConfig.storemedia)
                {
                    DBTempFiles tmp = new DBTempFiles()
                    {
                        oldname = resfile.oldname,
                        filepath = resfile.filepath,
                        savename = resfile.filename,
                    };
                    Record info = Record.Parse(tmp);
                    if (resfile.filedata != null)
                    {
                        info.Put("fileData", resfile.filedata);
                    }
                    // The swap finishes before this loop changes and saves the same record.
                    Task.WaitAny(ToResFile(info, resConfig, resfile));
                }
                //如果是二进制数据需保存或转换为base64,如果物理地址未存在文件数据,则强制更新一次文件
                if (resConfig.isbtye == 1)
                {
                    resfile.filedata = Files.GetFileBytes(accessPath);
                }
                if (resConfig.isbase64 == 1)
                {
                    // Bytes are reread from accessPath only when the row has none, and base64 is
                    // set only when some were found.
                    if (resfile.filedata == null || resfile.filedata.Length < 1) resfile.filedata = Files.GetFileBytes(accessPath);
                    if (resfile.filedata != null && resfile.filedata.Length > 0)
                    {
                        resfile.base64 = Convert.ToBase64String(resfile.filedata);
                    }
                }
                // The config's version marks the row as repaired so the next call skips it.
                resfile.version = resConfig.version;
                dao.Save(resfile);
            });
            return new Receipt();
        }
        /// <summary>
        /// 主要用于临时文件的维护
        /// </summary>
        public static Receipt RepairTempFiles(List<DBTempFiles> tfs)
        {
            IDao dao = DaoSeesion.NewDao();
            Receipt state = new Receipt(false);
            try
            {
                //1.扫描该对象是否过期,如果过期则删除该文件
                tfs.ForEach(tf =>
                {
                    //1.1文件实体地址
                    string filepath = Configs.GetString("tempUpFileDir") + "//" + tf.savename;
                    //1.2如果地址存在
                    if (Files.IsExistFile(filepath))
                    {
                        //1.1如果实体地址已存在则判断文件是否过期,如果过期则删除物理地址及数据库中的数据
                        if (tf.outtime < DateTime.Now)
                        {
                            dao.Delete(tf);
                            Files.DeleteFile(filepath);
                        }
                        else
                        {
                            //1.2如果存在则标识当前存储的文件已失去了过期时间
                            tf.isexist = 1;
                            tf.isdeleted = 0;
                            tf.updatetime = DateTime.Now;
                            dao.Save(tf);
                        }
                    }
                    else//如果实体地址不存在
                    {
                        //1.3如果文件已丢失则直接删除
                        dao.Delete(tf);
                    }
                });
                // Success is set only after every entry is handled; an exception skips the rest of
                // the list and gives a failed receipt.
                state.Ok();
            }
            catch (Exception) { state.Error(); }
            dao.Close();
            return state;
        }
        /// <summary>
        /// 删除资源
        /// </summary>
        /// <param name="resfiles"></param>
        public static Receipt DeleteRes(List<DBResFile> resfiles)
        {
            // A null or empty list returns failure before any directory is created.
            if (resfiles == null || resfiles.Count < 1) return new Receipt(false);
            YFDao dao = DaoSeesion.NewDao();
            //1.1 建立一个临时目录
            string path = Configs.GetString("tempUpFileDir") + "//deletes_" + Times.TimeCode();
            // A leading "." or "~" is replaced by the application base directory, e.g.
            // "~/temp//deletes_X" becomes the base directory followed by "/temp//deletes_X".
            path = Regex.Replace(path, "^[\\.~]", AppDomain.CurrentDomain.BaseDirectory);
            Files.CreateDirectory(path);
            foreach (var file in resfiles)
            {
                // GetResUrl with option 0 may create a cached copy first; its result is read as a
                // file path to back up the bytes.
                string resUrl = GetResUrl(file);
                //1.2 把文件复制到此目录
                byte[] bs = Files.GetFileBytes(resUrl);
                // The backup uses the file name part of oldname and is skipped when no bytes were
                // read or the name is blank.
                string backupName = Path.GetFileName(file.oldname);
                if (!(bs == null || bs.Length == 0) && Strings.HasValue(backupName))
                {
                    Files.CreateFile(path + "//" + backupName, bs);
                }
                //2.区分文件类型
                DBResConfig resconfig = dao.Fetch<DBResConfig>(file.resid);
                // The physical copy is removed per medium; db media needs no step because deleting
                // the row removes its bytes.
                switch (file.storemedia)
                {
                    case "server":
                        if (Strings.IsBlank(file.resid)) break;
                        if (resconfig == null) break;
                        resUrl = Configs.GetString("ServicePath") + "/" + resconfig.dirpath + "/" + file.filename;
                        Files.DeleteFile(resUrl);
                        break;
                    case "local":
                        Files.DeleteFile(file.filepath);
                        break;
                    case "db":
                        break;
                    case "cloud":
                        StoreQiNiu ql = new StoreQiNiu();
                        ql.DeleteFile(file.filename);
                        break;
                    case "ftp":
                        Record ftpObj = Json.fromJson<Record>(resconfig.param);
                        if (ftpObj == null) break;
                        string host = ftpObj.GetString("server,url", true);
                        string userName = ftpObj.GetString("usename", true);
                        string pwd = ftpObj.GetString("password", true);
                        WebFtp ftp = new WebFtp(host, ftpObj.GetString("dir,path,uri", true), userName, pwd);
                        ftp.Delete(file.filename);
                        break;
                }
                //如果资源对象来自于缓存,则删除缓存资源表及缓存文件
                List<DBTempFiles> files = file.Link<DBTempFiles>(dao, "md5");
                if (files != null && files.Count > 0)
                {
                    foreach (DBTempFiles tempFile in files)
                    {
                        string localFilePath = Configs.GetString("tempUpFileDir") + "/" + file.filename;
                        Files.DeleteFile(localFilePath);
                        dao.Delete(tempFile);//删除缓存记录
                    }
                }
                // The resource row is deleted after its files, whether or not the physical deletes
                // succeeded.
                dao.Delete(file);
            }
            dao.Close();
            // The archive name calls Times.TimeCode again instead of reusing the backup
            // directory's name.
            string targetPath = Configs.GetString("tempUpFileDir") + "//deletes_" + Times.TimeCode() + ".gzip";
            // The backup directory is compressed and then removed; the receipt succeeds when the
            // gzip result has no errors and carries that result as data.
            var gzipResult = GZip.Compress(path, Files.RepairPath(targetPath), true);
            Files.DeleteDirectory(path);
            return new Receipt(Strings.IsBlank(gzipResult.Errors), gzipResult.Errors).setData(gzipResult);
        }
        /// <summary>
        /// 读取Excel文件中的数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="sheetName"></param>
        /// <param name="columns">excel列名与表列名的映射对象</param>
        /// <returns></returns>
        public static Receipt ReadExcel(string filePath, string sheetName, string columns)
        {
            Receipt result = new Receipt(false);
            if (!Files.IsExistFile(filePath)) return result;
            string suffixName = Path.GetExtension(filePath);
            // The pattern is unanchored, so it only checks that the extension contains one of the
            // three letter groups.
            if (!Regex.IsMatch(suffixName, "(xls)|(xlsx)|(et)")) return result.Error("导入文件必须是Excel文件");
            string ext = Files.GetFileRelExt(filePath);
            // A second check compares the value from Files.GetFileRelExt against two number pairs
            // before opening the file.
            if (!Regex.IsMatch(ext, "(80,75)|(208,207)")) return result.Error("导入文件必须是Excel文件");

            List<Record> cols = null;
            if (Strings.HasValue(columns))
                cols = Json.fromJson<List<Record>>(columns);
            string connStr = string.Empty;
            // The OLE DB provider is picked by the exact extension, with HDR=Yes treating the
            // first row as headers and IMEX=1 reading mixed columns as text.
            switch (suffixName)
            {
                case ".xls":
                    connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Extended Properties='Excel 8.0;HDR=Yes;IMEX=1'";
                    break;
                case ".xlsx":
                    connStr = "Provider=Microsoft.Ace.OleDb.12.0;data source=" + filePath + ";Extended Properties='Excel 12.0; HDR=Yes; IMEX=1'";
                    break;
                case ".et":
                    connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Extended Properties='Excel 8.0;HDR=Yes;IMEX=1'";
                    break;
            }
            using (OleDbConnection conn = new OleDbConnection(connStr))
            {
                conn.Open();

                // The provider's table schema lists the sheets, and column index 2 of each row is
                // the sheet name used in the query.
                DataTable dtSheetName = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                if (dtSheetName == null) return result.Error("工作薄不存在");
                //1.如果未设置工作薄则读取第一个
                DataRow[] rows = dtSheetName.Select();
                // A sheetName selects the first sheet whose name contains it; without one the
                // first sheet in the schema is read.
                if (Strings.HasValue(sheetName)) rows = dtSheetName.Select("table_name like '%" + sheetName + "%'");
                if (rows.Length < 1) return result.Error("工作薄不存在");
                string selectSql = "select * from [" + rows[0][2].ToString().Trim() + "]";
                //2.读取数据
                DbCommand cmd = new OleDbCommand(selectSql, conn);
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    List<Record> records = new List<Record>();
                    List<Record> columnList = new List<Record>();
                    while (reader.Read())
                    {
                        // Column mapping is built once, on the first data row, so a sheet with no
                        // data rows gives no records.
                        if (columnList.Count == 0)
                        {
                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                //生成字段顺序对象
                                Record column = new Record();
                                column.Put("fieldname", reader.GetName(i).ToLower());
                                column.Put("title", reader.GetName(i).ToLower());
                                // The mapping is applied only when it has more than one entry; a
                                // single-entry list is ignored.
                                if (cols != null && cols.Count > 1)
                                {
                                    // A mapping entry matches a header by fieldname or title,
                                    // ignoring case, and replaces the default, e.g. header "Name"
                                    // with {fieldname:"user_name",title:"name"} gives the key
                                    // "user_name".
                                    Record mc = cols.FirstOrDefault(x => x.GetString("fieldname", true).ToLower() == reader.GetName(i).ToLower() || x.GetString("title", true).ToLower() == reader.GetName(i).ToLower());
                                    if (mc != null && mc.Count > 0)
                                    {
                                        columnList.Add(mc);
                                    }
                                    else columnList.Add(column);
                                }
                                else columnList.Add(column);
                            }
                        }
                        Record row = new Record();
                        for (int i = 0, len = columnList.Count; i < len; ++i)
                        {
                            // Null cells are left out of the row rather than stored as empty
                            // values.
                            if (!reader.IsDBNull(i))
                            {
                                string cell_fieldname = columnList[i].GetString("fieldname");
                                var cell = reader[i];
                                Type type = reader.GetFieldType(i);
                                if (type != null)
                                {
                                    var _type = type.ToString().ToLower();
                                    switch (_type)
                                    {
                                        case "system.string":
                                            row.Put(cell_fieldname, cell.ToString());
                                            break;
                                        case "system.datetime":
                                            // Dates become text in year-month-day
                                            // hour:minute:second form; numbers and other types
                                            // keep their values.
                                            row.Put(cell_fieldname, ((DateTime)cell).ToString("yyyy-MM-dd HH:mm:ss"));
                                            break;
                                        case "system.decimal":
                                        case "system.int32":
                                        case "system.double":
                                            row.Put(cell_fieldname, cell);
                                            break;
                                        case "system.dbnull":
                                            break;
                                        default:
                                            row.Put(cell_fieldname, cell);
                                            break;
                                    }
                                }
                            }
                        }
                        records.Add(row);
                    }
                    Record r = new Record();
                    // The result holds the columns argument string as passed in, not the built
                    // column list, together with the records.
                    r.Put("columns", columns);
                    r.Put("records", records);
                    result.setData(r).Result = true;
                    reader.Close();
                }
                conn.Close();
            }
            return result;
        }
        #endregion 

    }
}
