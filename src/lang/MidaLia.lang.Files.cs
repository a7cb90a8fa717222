/*
 * Static helpers that create, test, list, copy, move and delete files and directories, hash files,
 * read bytes from a path or URL, GZip a single file, and read a file's first three bytes.
 * RepairPath turns a leading "." or "~" into the application base directory and returns a full
 * path. The existence checks go through RepairPath, while several calls hand the given path to
 * System.IO unchanged. Missing inputs mostly give null, false or "" rather than an exception, but
 * Compress, Decompress and GetFileBytes let I/O errors propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using MidaLia.data;
using MidaLia.lang;
using System.IO.Compression;
using MidaLia.json;

namespace MidaLia.lang
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public class Files
    {
        #region 目录操作

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="directoryPath">目录路径</param>
        /// <returns>创建是否成功</returns>
        public static bool CreateDirectory(String directoryPath)
        {
            // Returns true when the directory already exists or is created along with any missing
            // parents. Any exception gives false.
            try
            {
                // 如果当前目录存在则返回
                if (Directory.Exists(directoryPath)) return true;
                Directory.CreateDirectory(directoryPath);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 是否存在目录
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public static bool IsExistDirectory(String directoryPath)
        {
            // Uses RepairPath, so "~/logs" and "./logs" are resolved against the application base
            // directory.
            return Directory.Exists(RepairPath(directoryPath));
        }
        /// <summary>
        /// 是否存在文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsExistFile(string filePath)
        {
            return (File.Exists(RepairPath(filePath)));
        }
        /// <summary>
        /// 判断目录是否为空
        /// </summary>
        /// <param name="directoryPath">目录路径</param>
        /// <returns>目录是否为空</returns>
        public static bool IsEmptyDirectory(String directoryPath)
        {
            // A missing directory makes GetFileNames return null. Reading Length on that null
            // throws, the catch handles it, and the directory is reported as empty.
            directoryPath = RepairPath(directoryPath);
            try
            {
                // 定义文件和文件的数组
                String[] fileNames;
                String[] dirNames;

                // 父目录下的文件和文件的路径
                fileNames = GetFileNames(directoryPath);
                if (fileNames.Length != 0)
                {
                    return false;
                }

                // 父目录下的文件夹和文件夹的路径
                dirNames = GetDirectories(directoryPath);
                return dirNames.Length == 0;
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary>
        /// 父目录下是否含有指定的文件或文件夹（不包括子文件夹）
        /// </summary>
        /// <param name="directoryPath">目录路径</param>
        /// <param name="searchPattern">检索条件</param>
        /// <returns>true-包含；false-不包含</returns>
        public static bool Contains(String directoryPath, String searchPattern)
        {
            // Only files are matched, so a subdirectory whose name fits the pattern does not
            // count. A missing directory makes GetFileNames return null, which ends up as false
            // through the catch.
            try
            {
                // 查出父目录下的所有的文件和文件夹的路径
                String[] fileNames = GetFileNames(directoryPath, searchPattern, false);

                // 父目录下查出文件和文件夹
                return (fileNames.Length != 0);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 检查文件（是否含有子文件夹）
        /// </summary>
        /// <param name="directoryPath">目录路径</param>
        /// <param name="searchPattern">检索条件</param>
        /// <param name="isSearchChild">是否搜索子目录</param>
        /// <returns>true-包含；false-不包含</returns>

        public static bool Contains(String directoryPath, String searchPattern, Boolean isSearchChild)
        {
            // Same as the two-argument form, but with isSearchChild the search runs through all
            // subdirectories.
            try
            {
                // 查出父目录下的所有的文件和文件夹的路径
                String[] fileNames = GetFileNames(directoryPath, searchPattern, isSearchChild);

                // 父目录下查出文件和文件夹
                return (fileNames.Length != 0);
            }
            catch (Exception)
            {
                return false;
            }

        }

        #endregion
        #region 文件操作

        /// <summary>
        /// 创建文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns></returns>
        public static void CreateFile(string filePath)
        {
            // An existing file is left untouched. Otherwise an empty file is created, and its
            // stream is closed so the file is not held open.
            if (IsExistFile(filePath)) return;
            FileInfo fileInfo = new FileInfo(filePath);
            FileStream fs = fileInfo.Create();
            fs.Close();
        }
        /// <summary>
        /// File.Create truncates any existing file, so the buffer replaces the previous contents.
        /// </summary>
        public static void CreateFile(string filePath, byte[] buffer)
        {
            FileStream fs = File.Create(filePath);
            fs.Write(buffer, 0, buffer.Length);
            fs.Close();

        }
        /// <summary>
        /// 得到当前目录下的所有文件
        /// </summary>
        /// <param name="directoryPath">目录路径</param>
        /// <returns>文件数组</returns>
        public static String[] GetFileNames(String directoryPath)
        {
            // Returns null, not an empty array, for a missing directory, so callers must test for
            // null.
            if (!IsExistDirectory(directoryPath))
            {
                return null;
            }
            // 得到当前目录下的所有文件
            return Directory.GetFiles(RepairPath(directoryPath));
        }
        /// <summary>
        /// 当前目录下是否含有指定的文件
        /// </summary>
        /// <param name="directoryPath">目录路径</param>
        /// <param name="searchPattern">检索条件</param>
        /// <param name="isSearchChild">是否搜索子目录</param>
        /// <returns>文件数组</returns>
        public static String[] GetFileNames(String directoryPath, String searchPattern, bool isSearchChild)
        {
            // The existence check uses the repaired path, but GetFiles receives the path as given.
            if (!IsExistDirectory(directoryPath))
            {
                return null;
            }
            // 得到当前目录下的所有文件
            return Directory.GetFiles(directoryPath, searchPattern, isSearchChild ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// 得到文件下的所有目录
        /// </summary>
        /// <param name="directoryPath">目录路径</param>
        /// <returns>目录数组</returns>
        public static String[] GetDirectories(String directoryPath)
        {
            // 得到当前目录下所有子目录的路径
            return Directory.GetDirectories(directoryPath);
        }
        /// <summary>
        /// 得到目录下的指定目录
        /// </summary>
        /// <param name="directoryPath">目录路径</param>
        /// <param name="searchPattern">检索条件</param>
        /// <param name="isSearchChild">是否搜索子目录</param>
        /// <returns>目录数组</returns>
        public static String[] GetDirectories(String directoryPath, String searchPattern, Boolean isSearchChild)
        {
            // 得到当前目录下所有子目录的路径
            return Directory.GetDirectories(directoryPath, searchPattern, isSearchChild ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }


        /// <summary>
        /// The last argument tells File.Copy to overwrite an existing destination.
        /// </summary>
        public static void Copy(string sourceFilePath, string destFilePath)
        {
            File.Copy(sourceFilePath, destFilePath, true);
        }
      
        /// <summary>
        /// Nothing happens when the destination directory does not exist. A file of the same name
        /// there is deleted first so that File.Move does not fail.
        /// </summary>
        public static void Move(string sourceFilePath, string destDirectoryPath)
        {
            String newFileName = Path.GetFileName(sourceFilePath);
            if (!IsExistDirectory(destDirectoryPath)) return;
            if (IsExistFile(destDirectoryPath + @"\" + newFileName))
            {
                DeleteFile(destDirectoryPath + @"\" + newFileName);
            }
            File.Move(sourceFilePath, destDirectoryPath + @"\" + newFileName);
        }
        /// <summary>
        /// 修复路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string RepairPath(string path)
        {
            // Blank input returns "". Only one leading "." or "~" is replaced: with base
            // "C:\app\", "~/cfg/a.json" becomes "C:\app\cfg\a.json" and "../x" becomes "C:\app\x".
            if (path.IsBlank()) return "";
            path = Regex.Replace(path, @"^[\.~]", AppDomain.CurrentDomain.BaseDirectory);
            return Path.GetFullPath(path);
        }
        #endregion
        #region 清除操作
        /// <summary>
        /// 清空指定文件夹下面的所有内容
        /// </summary>
        /// <param name="directoryPath">待清空的文件夹路径（绝对路径）</param>
        public static void ClearDirectory(String directoryPath)
        {
            // Deletes every file and subdirectory but keeps the directory itself.
            if (!IsExistDirectory(directoryPath)) return;
            //删除文件
            string[] fileNames = GetFileNames(directoryPath);
            foreach (String fileName in fileNames)
            {
                DeleteFile(fileName);
            }
            //删除文件夹
            String[] directoryNames = GetDirectories(directoryPath);
            foreach (String directoryName in directoryNames)
            {
                DeleteDirectory(directoryName);
            }
        }
        /// <summary>
        /// 清除文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void ClearFile(string filePath)
        {
            // Leaves an empty file at the path; a missing file simply ends up created empty.
            File.Delete(filePath);
            CreateFile(filePath);
        }

        #endregion

        #region 删除操作

        /// <summary>
        /// 删除指定文件
        /// </summary>
        /// <param name="filePath">文本文件路径</param>
        public static void DeleteFile(string filePath)
        {
            // A missing file is ignored.
            filePath = RepairPath(filePath);
            if (IsExistFile(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// 删除指定目录及其所有子目录（包括目录下的文件）
        /// </summary>
        /// <param name="directoryPath">待删除的目录路径</param>
        public static void DeleteDirectory(string directoryPath)
        {
            // Deletes recursively. A missing directory is ignored.
            if (IsExistDirectory(RepairPath(directoryPath)))
            {
                Directory.Delete(RepairPath(directoryPath), true);
            }
        }
        #endregion
        /// <summary>
        /// 扫描目录,列出所有文件
        /// </summary>
        /// <param name="dirName"></param>
        /// <returns></returns>
        public static List<string> ScanDir(string dirName)
        {
            // Lists only the top level and returns full paths. A missing directory or one without
            // files gives null rather than an empty list.
            if (!Directory.Exists(RepairPath(dirName))) return null;
            DirectoryInfo dir = new DirectoryInfo(RepairPath(dirName));
            var files = dir.GetFiles("*.*", SearchOption.TopDirectoryOnly);//列出文件夹下所有文件
            var vs = files.Select(file => file.FullName).ToList();//把文件名加处理加入集合
            if (vs.Count < 1) return null;
            return vs;
        }
        /// <summary>
        /// 是否存在文件或目录
        /// </summary>
        /// <param name="fileOrDir"></param>
        /// <returns></returns>
        public static bool IsExist(string fileOrDir)
        {
            // The presence of an extension decides which check runs: "a/b.txt" is tested as a file
            // and "a/b" as a directory, so a directory named "v1.2" is tested as a file.
            if (Path.GetExtension(fileOrDir).HasValue())
            {
                return IsExistFile(fileOrDir);
            }
            else
            {
                return IsExistDirectory(fileOrDir);
            }
        }
        /// <summary>
        /// 文件的MD5算法
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <returns>文件的MD5值</returns>
        public static string GetMD5File(string fileName)
        {
            try
            {
                // Any error, including a missing file, gives "".
                // Opened for reading only, so read-only files and files open elsewhere are hashed.
                FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // "x2" writes each of the 16 digest bytes as two lowercase hex digits, giving
                    // 32 characters.
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 文件转byte
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static byte[] FileToBytes(string fileName)
        {
            // Applies the same leading "." or "~" rewrite that RepairPath does.
            if (Regex.IsMatch(fileName, @"^[\.~]"))
            {
                fileName = Regex.Replace(fileName, @"^[\.~]", AppDomain.CurrentDomain.BaseDirectory);
            }
            fileName = Path.GetFullPath(fileName);
            // Returns null when the file does not exist.
            if (!IsExistFile(fileName)) return null;
            return File.ReadAllBytes(fileName);
        }
        /// <summary>
        /// 文件转byte
        /// </summary>
        /// <param name="path">路径或网址</param>
        /// <returns></returns>
        public static byte[] GetFileBytes(string path)
        {
            // Returns null for an empty path.
            if (string.IsNullOrEmpty(path)) return null;
            /////网址/////////////
            if (Regex.IsMatch(path, @"(http(s?)://)|(ftp://)"))
            {
                WebRequest wrq = WebRequest.Create(path);
                // The whole body is read, chunked or not, and the response is closed. The bytes are
                // returned only when there is at least one.
                using (WebResponse wrp = wrq.GetResponse())
                using (Stream s = wrp.GetResponseStream())
                {
                    byte[] barr = s.ToBytes();
                    if (barr.Length > 0) return barr;
                }
            }
            else//文件
            {
                // IsExistFile repairs the path, so "~"-relative files are accepted.
                if (!IsExistFile(path)) return null;
                return FileToBytes(path);
            }
            return null;

        }
        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="sourcePath">源文件路径</param>
        /// <param name="zipPath">目标文件路径</param>
        /// <returns></returns>
        public static bool Compress(string sourcePath, string zipPath)
        {
            // Reads the whole source into memory and writes it to zipPath as GZip, replacing any
            // existing file there. Returns false only when the source is missing; errors are
            // rethrown.
            sourcePath = RepairPath(sourcePath);
            if (!IsExistFile(sourcePath)) return false;
            bool flag = false;
            FileStream fis = File.OpenRead(sourcePath);
            FileStream fos = File.Create(zipPath);
            byte[] by = new byte[fis.Length];
            GZipStream zos = null;
            try
            {
                fis.Read(by, 0, by.Length);
                zos = new GZipStream(fos, CompressionMode.Compress);
                zos.Write(by, 0, by.Length);
                flag = true;
            }
            catch
            {
                throw;
            }
            finally
            {
                // The GZip stream is closed before the output file so that it finishes writing its
                // data into that file first.
                zos.Close();
                fis.Close();
                fos.Close();

            }
            return flag;
        }
        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="zipPath">压缩路径</param>
        /// <param name="filePath">目标文件路径</param>
        /// <returns></returns>
        public static bool Decompress(string zipPath, string filePath)
        {
            // Returns false when the archive is missing. Otherwise it creates the target's
            // directory and overwrites the target file.
            zipPath = RepairPath(zipPath);
            if (!IsExistFile(zipPath)) return false;

            bool flag = false;
            FileStream fos = File.OpenRead(zipPath);
            // The folder of the file, for example "C:\out" for "C:\out\a.txt", or the current one.
            string path = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            FileStream fis = File.Create(filePath);
            GZipStream zos = null;
            // The buffer is sized to the compressed length and reused for every chunk until Read
            // returns 0.
            byte[] by = new byte[(int)fos.Length];
            try
            {
                // leaveOpen is true, so the archive stream is closed separately in the finally
                // block.
                zos = new GZipStream(fos, CompressionMode.Decompress, true);
                int len;
                while ((len = zos.Read(by, 0, by.Length)) > 0)
                    fis.Write(by, 0, len);
                flag = true;
            }
            catch
            {
                flag = false;
                throw;
            }
            finally
            {
                fos.Close();
                fis.Close();
                zos.Close();
            }
            return flag;
        }
        /// <summary>
        /// 获取文件实际后缀
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetFileRelExt(string file)
        {
            // For an existing file, the first three bytes are returned as decimal numbers joined
            // by commas, for example bytes 1, 2, 3 give "1,2,3". Bytes past the end of a shorter
            // file stay 0. A missing file returns its extension text, such as ".txt", instead.
            if (IsExistFile(file))
            {
                FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
                byte[] filetype = new byte[3];
                string bax = string.Empty;
                try
                {
                    fs.Read(filetype, 0, 3);
                    bax = filetype[0].ToString() + "," + filetype[1].ToString() + "," + filetype[2].ToString();
                }
                catch (Exception)
                {
                    throw new YFException("发生了异常");
                }
                fs.Close();
                return bax;
            }
            else return Path.GetExtension(file);
        }
        /// <summary>
        /// 查看扩展名
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static string GetFileRelExt(Stream fs)
        {
            // Reads from the stream's current position and advances it by up to three bytes; the
            // stream is neither rewound nor closed.
            byte[] filetype = new byte[3];
            string bax = string.Empty;
            try
            {
                fs.Read(filetype, 0, 3);
                bax = filetype[0].ToString() + "," + filetype[1].ToString() + "," + filetype[2].ToString();
            }
            catch (Exception)
            {
                throw new YFException("发生了异常");
            }

            return bax;
        }
    }
}
