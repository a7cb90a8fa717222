/*
 * Packs the files of a folder, optionally recursive, into one gzip stream as records of relative
 * path, length and bytes, written by a BinaryWriter in UTF-8. Failures never escape: each file's
 * error, or one for the whole run, is appended to the result's Errors text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MidaLia.tools
{
    /// <summary>
    /// 压缩结果
    /// </summary>
    public class GZipResult
    {
        /// <summary>
        /// 压缩中出现的错误,没有错误时为空
        /// </summary>
        public string Errors { get; set; } = "";
    }

    /// <summary>
    /// 把目录压缩为一个gzip文件: 每个文件依次写入相对路径、长度和内容
    /// </summary>
    public static class GZip
    {
        public static GZipResult Compress(string folder, string targetFile, bool recursive)
        {
            var result = new GZipResult();
            try
            {
                folder = Path.GetFullPath(folder);
                var files = Directory.GetFiles(folder, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                using var writer = new BinaryWriter(new GZipStream(File.Create(targetFile), CompressionMode.Compress), Encoding.UTF8);
                foreach (var file in files)
                {
                    try
                    {
                        // The file is read whole before any write, so an unreadable file adds an
                        // error but no partial record.
                        var data = File.ReadAllBytes(file);
                        // The full folder path is cut off and leading separators are trimmed:
                        // folder d with file d\x\a.txt gives x\a.txt.
                        writer.Write(file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar));
                        writer.Write(data.Length);
                        writer.Write(data);
                    }
                    catch (Exception e)
                    {
                        result.Errors += file + ": " + e.Message + ";";
                    }
                }
            }
            catch (Exception e)
            {
                result.Errors += e.Message + ";";
            }
            return result;
        }
    }
}
