/*
 * Wraps FtpWebRequest to upload, download, delete, rename, list and create files and folders in
 * one FTP server directory. Every operation builds a new request from BasicURI plus a name,
 * attaches UserName and Password as credentials, and closes its response on success. Most methods
 * catch request failures and report them as false, null, zero or silence instead of throwing. The
 * listing methods feed each other: GetDirectoryList parses the GetFilesDetailList lines and
 * DirectoryExist scans that result, while FileExist scans GetFileList. BasicURI is built only by
 * the four-argument constructor and GotoDirectory, so after the parameterless constructor it must
 * be assigned before any request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MidaLia.lang;

namespace MidaLia.net
{
    /// <summary>
    /// Ftp上传下载客户端
    /// </summary>
    public class WebFtp
    {
        /// <summary>
        /// ftp服务器
        /// </summary>
        public string Server { set; get; }
        /// <summary>
        /// 远程路径
        /// </summary>
        public string RemotePath { set; get; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { set; get; }
        /// <summary>
        /// 用户密码
        /// </summary>
        public string Password { set; get; }
        /// <summary>
        /// 基本ureipath
        /// </summary>
        public string BasicURI { set; get; }
        /// <summary>
        /// 日志信息
        /// </summary>
        public string LogInfo { set; get; }
        /// <summary>
        /// ftp连接辅助类
        /// </summary>
        public WebFtp()
        {
        }
        /// <summary>
        /// ftp连接辅助类
        /// </summary>
        /// <param name="ip">ftp服务端</param>
        /// <param name="remotePath">远程路径</param>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        public WebFtp(string ip, string remotePath, string username, string password)
        {
            Server = ip;
            RemotePath = remotePath;
            UserName = username;
            Password = password;
            BasicURI = "ftp://" + Server + "/" + remotePath + "/";
        }
        #region 上传
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="fileData">转换为字节数的文件</param>
        /// <param name="fileName">文件名（须包含文件扩展名）</param>
		/// <returns>成功返回true,否则返回false</returns>
        public bool Upload(byte[] fileData, string fileName)
        {
            //1 参数校验
            if (fileData == null || fileData.Length < 1 || Strings.IsBlank(fileName)) return false;

            // Only the stream write is inside the try, so an exception from composing the URI or
            // creating the request reaches the caller instead of becoming false.
            bool result = false;
            //2 创建上传请求
            FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(BasicURI + fileName));
            ftp.Credentials = new NetworkCredential(UserName, Password);
            // Without keep-alive the control connection is closed after this request, so every
            // call logs in afresh.
            ftp.KeepAlive = false;
            ftp.Method = WebRequestMethods.Ftp.UploadFile;
            // Binary mode sends the bytes unchanged; ASCII mode could rewrite line endings.
            ftp.UseBinary = true;
            // Declares the exact number of bytes the request stream will carry.
            ftp.ContentLength = fileData.Length;
            //3.上传文件
            try
            {
                // Success means the whole array was written and the stream closed without an
                // exception; no reply from the server is read here.
                Stream stream = ftp.GetRequestStream();
                stream.Write(fileData, 0, fileData.Length);
                stream.Close();
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="filename">文件全名 路径+文件名</param>
        /// <returns>成功返回true，否则返回false</returns>
		public bool Upload(String filename)
        {
            bool result = false;

            //1 创建上传请求
            System.IO.FileInfo fileInf = new System.IO.FileInfo(filename);
            // Only the local file's name is kept, so "dir\a.txt" is stored remotely as BasicURI +
            // "a.txt".
            string uri = BasicURI + fileInf.Name;
            FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(uri));
            ftp.Credentials = new NetworkCredential(UserName, Password);
            ftp.KeepAlive = false;
            ftp.Method = WebRequestMethods.Ftp.UploadFile;
            ftp.UseBinary = true;
            // The length comes from the file on disk, so the file must exist; FileInfo.Length
            // throws otherwise, and this line is outside the try.
            ftp.ContentLength = fileInf.Length;
            //2 上传文件
            int buffLength = 2048;
            // The file is sent in chunks of at most 2048 bytes instead of being loaded whole.
            byte[] buff = new byte[buffLength];
            int contentLen;
            // The file is opened outside the try and closed in finally, on every path.
            FileStream fs = fileInf.OpenRead();
            try
            {
                Stream strm = ftp.GetRequestStream();
                contentLen = fs.Read(buff, 0, buffLength);
                // Read returns 0 only at end of file; a 5000-byte file goes out as 2048, 2048 and
                // 904 bytes, each write using the count actually read.
                while (contentLen != 0)
                {
                    strm.Write(buff, 0, contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }
                // Closing the request stream finishes sending the data.
                strm.Close();
                fs.Close();
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
                fs.Close();
            }
            return result;
        }
        #endregion

        #region 下载
        /// <summary>
        /// 返回byte类型的文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>文件流</returns>
        public byte[] Download(String fileName)
        {
            // null covers both a failed request and a missing response stream.
            try
            {
                //1 创建下载请求
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(BasicURI+fileName));
                ftp.Method = WebRequestMethods.Ftp.DownloadFile;
                ftp.UseBinary = true;
                ftp.Credentials = new NetworkCredential(UserName, Password);
                //2.获取响应流
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream stream = response.GetResponseStream();
                // The whole remote file is read into memory by StreamBytes.ToBytes, so memory use
                // grows with the file size.
                byte[] bytes = stream == null ? null:StreamBytes.ToBytes(stream);
                if (stream != null) stream.Close();
                response.Close();
                return bytes;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 下载文件,保存到指定目录
        /// </summary>
        /// <param name="filePath">下载保存文件路径</param>
        /// <param name="fileName">下载文件名</param>
        /// <returns>成功返回true,否则返回false</returns>
		public bool Download(String filePath, String fileName)
        {
            // Returns true only after the whole remote stream has been copied to disk.
            bool result = false;
            FileStream outPutStream = null;
            try
            {
                //2　创建下载请求
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(BasicURI + fileName));
                ftp.Method = WebRequestMethods.Ftp.DownloadFile;
                ftp.UseBinary = true;
                ftp.Credentials = new NetworkCredential(UserName, Password);
                //3 响应流
                FtpWebResponse ftpResponse = (FtpWebResponse)ftp.GetResponse();
                Stream ftpStream = ftpResponse.GetResponseStream();
                //1 创建流: only once the remote file answers, so a failed request leaves no empty file
                outPutStream = new FileStream(filePath + "\\" + fileName, FileMode.Create);
                // The local path is folder plus backslash plus the remote name, e.g. "save" and
                // "a.txt" give "save\a.txt"; FileMode.Create replaces an existing file there.
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];
                readCount = ftpStream.Read(buffer, 0, bufferSize);
                // Read returns 0 at the end of the remote data; each write stores only the
                // readCount bytes received.
                while (readCount > 0)
                {
                    outPutStream.Write(buffer, 0, readCount);
                    readCount = ftpStream.Read(buffer, 0, bufferSize);
                }
                ftpStream.Close();
                outPutStream.Close();
                ftpResponse.Close();
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
                // Closes the local file on every path; if the copy failed midway, the partly
                // written file stays on disk.
                if (outPutStream != null) outPutStream.Close();
            }
            return result;
        }
        #endregion

        #region 删除
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileName">文件名</param>
		/// <returns>成功返回true,否则返回false</returns>
        public Boolean Delete(String fileName)
        {
            try
            {
                //1 创建删除请求
                string uri = BasicURI + fileName;
                // Deletes a single file; folders go through RemoveDirectory.
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(uri));
                ftp.Credentials = new NetworkCredential(UserName, Password);
                ftp.KeepAlive = false;
                ftp.Method = WebRequestMethods.Ftp.DeleteFile;
                //2 响应请求
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream datastream = response.GetResponseStream();
                StreamReader sr = new StreamReader(datastream);
                // The reply body is read and discarded; success is decided by GetResponse, which
                // throws a WebException when the server rejects the command.
                sr.ReadToEnd();
                sr.Close();
                datastream.Close();
                response.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region 删除文件夹
        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="folderName">文件路径</param>
        /// <returns>成功返回true,否则返回false</returns>
		public Boolean RemoveDirectory(String folderName)
        {
            try
            {
                //1 删除文件夹请求
                string uri = BasicURI + folderName;
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(uri));
                ftp.Credentials = new NetworkCredential(UserName, Password);
                ftp.KeepAlive = false;
                ftp.Method = WebRequestMethods.Ftp.RemoveDirectory;
                //2 获取响应流
                LogInfo = string.Empty;

                // LogInfo was cleared just before, so a failed request leaves it empty rather than
                // holding an older reply.
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream datastream = response.GetResponseStream();
                StreamReader sr = new StreamReader(datastream);
                // On success LogInfo holds whatever text the server's response stream returned.
                LogInfo = sr.ReadToEnd();
                sr.Close();
                datastream.Close();
                response.Close();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        
        #region 文件列表及文件目录内容获取
        /// <summary>
        /// 获取当前目录下明细(包含文件和文件夹)
        /// </summary>
        /// <returns>明细字符串</returns>
        public string[] GetFilesDetailList()
        {
            try
            {
                // Lines are collected with "\n" separators and split at the end, so the caller
                // gets one raw listing line per entry.
                StringBuilder result = new StringBuilder();
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(BasicURI));
                ftp.Credentials = new NetworkCredential(UserName, Password);
                // Lists BasicURI itself, the current directory; the line format depends on the
                // server, which is why GetDirectoryList accepts two styles.
                ftp.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                WebResponse response = ftp.GetResponse();
                // Names are decoded with the platform's default encoding.
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default);
                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                // This drops the trailing newline so Split does not produce an empty last entry.
                // An empty directory gives an empty array.
                if (result.Length > 0) result.Remove(result.ToString().LastIndexOf("\n"), 1);
                reader.Close();
                response.Close();
                return result.Length > 0 ? result.ToString().Split('\n') : new string[0];
            }
            catch (Exception)
            {
                // null, not an empty array, signals that the listing request failed.
                return null;
            }
        }

        /// <summary>
        /// 获取指定格式的文件
        /// </summary>
        /// <param name="mask">文件格式字符串</param>
        /// <returns>文件数组</returns>
		public string[] GetFileList(string mask)
        {
            StringBuilder result = new StringBuilder();

            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(BasicURI));
                ftp.UseBinary = true;
                ftp.Credentials = new NetworkCredential(UserName, Password);
                // ListDirectory returns bare names, one per line, unlike the detailed listing used
                // for folders.
                ftp.Method = WebRequestMethods.Ftp.ListDirectory;

                WebResponse response = ftp.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default);
                String line = reader.ReadLine();
                while (line != null)
                {
                    // Only the text before the first "*" is used, as a prefix: "rep*.txt" keeps
                    // "report.csv" as well as "rep1.txt"; a blank mask or "*.*" keeps every name.
                    // A mask with no "*" makes IndexOf give -1, Substring throws and the method
                    // returns null, as it does for a null mask.
                    if (mask.Trim() != string.Empty && mask.Trim() != "*.*")
                    {
                        string mask_ = mask.Substring(0, mask.IndexOf("*"));
                        // A name shorter than the prefix is skipped.
                        if (line.StartsWith(mask_))
                        {
                            result.Append(line);
                            result.Append("\n");
                        }
                    }
                    else
                    {
                        result.Append(line);
                        result.Append("\n");
                    }
                    line = reader.ReadLine();
                }
                // Drops the last separator so Split yields no empty final entry; with no matches
                // the result is an empty array.
                if (result.Length > 0) result.Remove(result.ToString().LastIndexOf('\n'), 1);
                reader.Close();
                response.Close();
                return result.Length > 0 ? result.ToString().Split('\n') : new string[0];
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 获取ftp文件服务器的目录
        /// </summary>
        /// <returns>所有子目录</returns>
        public string[] GetDirectoryList()
        {
            // A failed listing yields an empty array here instead of null.
            String[] details = GetFilesDetailList();
            if (details == null) return new string[0];
            string m = string.Empty;
            foreach (string str in details)
            {
                // Windows-style listing: the name follows the 5-character "<DIR>" marker, so a
                // line ending in "<DIR>   logs" gives "logs".
                int dirPos = str.IndexOf("<DIR>");
                if (dirPos > 0)
                {
                    m += str.Substring(dirPos + 5).Trim() + "\n";
                }
                else if (str.Trim().Substring(0, 1).ToUpper() == "D")
                {
                    // Handles the Unix "ls -l" style, where lines start with "d" and the name is
                    // the ninth field, whatever the widths of the columns before it.
                    string[] fields = new Regex(@"\s+").Split(str.Trim(), 9);
                    // Splitting into at most nine parts leaves spaces inside the ninth, so
                    // "drwxr-xr-x 2 u g 4096 Jan 1 10:00 my dir" gives "my dir"; the "." and ".."
                    // entries are skipped.
                    string dir = fields[fields.Length - 1].Trim();
                    if (dir != "." && dir != "..")
                    {
                        m += dir + "\n";
                    }
                }
            }

            // Every name ends with "\n", so the split leaves one empty last entry; with no folders
            // the array holds just an empty string.
            return m.Split('\n');
        }
        /// <summary>
        /// 判断当前目录下指定的子目录是否存在
        /// </summary>
        /// <param name="RemoteDirectoryName">指定的目录名</param>
        /// <returns></returns>
        public bool DirectoryExist(string RemoteDirectoryName)
        {
            // Each call makes a fresh listing request; names are trimmed on both sides and
            // compared case-sensitively.
            String[] dirList = GetDirectoryList();
            foreach (string str in dirList)
            {
                if (str.Trim() == RemoteDirectoryName.Trim())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 判断指定的文件在服务器上是否存在
        /// </summary>
        /// <param name="RemoteFileName">远程文件名</param>
        /// <returns></returns>
        public bool FileExist(string RemoteFileName)
        {
            // "*.*" takes the unfiltered branch of GetFileList; a failed listing counts as not
            // found, and names are compared trimmed and case-sensitively.
            String[] fileList = GetFileList("*.*");
            if (fileList == null) return false;
            foreach (String str in fileList)
            {
                if (str.Trim() == RemoteFileName.Trim())
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region 创建文件目录
        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="dirName">目录名</param>
        public void MakeDir(String dirName)
        {
            try
            {
                // Any failure is swallowed and nothing is returned, so a caller that must know the
                // folder exists can check DirectoryExist afterward.
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(BasicURI + dirName));
                ftp.Method = WebRequestMethods.Ftp.MakeDirectory;
                ftp.UseBinary = true;
                ftp.Credentials = new NetworkCredential(UserName, Password);
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream stream = response.GetResponseStream();
                stream.Close();
                response.Close();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region 获取文件大小

        /// <summary>
        /// 获取文件大小
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>文件大小</returns>
        public Int64 GetFileSize(String filename)
        {
            // Stays 0 when the request fails, so a failure looks the same as an empty file.
            long size=0;
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(BasicURI + filename));
                ftp.Method = WebRequestMethods.Ftp.GetFileSize;
                ftp.UseBinary = true;
                ftp.Credentials = new NetworkCredential(UserName, Password);
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream stream = response.GetResponseStream();
                // For a size request the response's ContentLength carries the size the server
                // reported; no body is read.
                size= response.ContentLength;
                stream.Close();
                response.Close();
            }
            catch (Exception)
            {
                
            }
            return size;
        }
        #endregion
        #region 文件改名
        /// <summary>
        /// 文件改名
        /// </summary>
        /// <param name="currentFilename">原文件名</param>
        /// <param name="newFilename">新文件名</param>
        /// <returns>成功返回true,否则返回false</returns>
        public bool ReName(String currentFilename, String newFilename)
        {
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(BasicURI + currentFilename));
                ftp.Method = WebRequestMethods.Ftp.Rename;
                // RenameTo is sent to the server as given; a path in it is resolved by the server,
                // which is how MoveFile moves a file.
                ftp.RenameTo = newFilename;
                ftp.UseBinary = true;
                ftp.Credentials = new NetworkCredential(UserName, Password);
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream stream = response.GetResponseStream();
                stream.Close();
                response.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        #region 移动文件
        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="currentFilename">文件的当前路径及文件名称</param>
        /// <param name="newDirectory">文件移动目的的路径及文件名</param>
        /// <returns>成功返回true,否则返回false</returns>
        public bool MoveFile(String currentFilename, String newDirectory)
        {
            // A move is a rename whose target holds a path, e.g. "archive/a.txt"; both arguments
            // are passed through unchanged.
            return ReName(currentFilename, newDirectory);
        }
        #endregion
        #region 切换当前目录
        /// <summary>
        /// 切换当前目录
        /// </summary>
        /// <param name="DirectoryName">目标目录名</param>
        /// <param name="IsRoot">决定从根目录进入还是从当前目录进入</param>
        public void GotoDirectory(string DirectoryName, bool IsRoot)
        {
            if (IsRoot)
            {
                // With IsRoot the name replaces the path entirely. Otherwise it is appended after a
                // "/".
                RemotePath = DirectoryName;
            }
            else
            {
                // Relative step: RemotePath "data" with DirectoryName "logs" becomes "data/logs".
                RemotePath = RemotePath + "/" + DirectoryName;
            }
            BasicURI = "ftp://" + Server + "/" + RemotePath + "/";
        }
        #endregion
    }
}
