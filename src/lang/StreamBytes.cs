using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MidaLia.lang
{
	/// <summary>
	/// 用与处理流
	/// </summary>
	public static class StreamBytes
	{
		/// <summary>
		/// 获取流长度
		/// </summary>
		/// <param name="stream">当前流</param>
		/// <returns></returns>
		public static long GetStreamLength(Stream stream)
		{
			// Counts by reading to the end. The position is restored only for seekable streams, so
			// a non-seekable stream is used up by this call.
			long initPosition = 0;
			long streamLen = 0;
			if (stream.CanSeek)
			{
				initPosition = stream.Position;
				stream.Position = 0;
			}

			try
			{
				byte[] byteBuffer = new byte[4096];//4k
				int nRead;
				while ((nRead = stream.Read(byteBuffer, 0, 4096)) > 0)
				{
					streamLen += nRead;
				}
			}
			finally
			{
				if (stream.CanSeek)
				{
					stream.Position = initPosition;
				}
			}
			return streamLen;
		}
		/// <summary>
		/// 读取字符串
		/// </summary>
		/// <param name="stream">当前流</param>
		/// <returns></returns>
		public static string ReadString(this Stream stream)
		{
			// Needs a seekable stream for Length, yet reads from the current position, so fewer
			// bytes are read when the stream is not at its start.
			return ReadString(stream, stream.Length);
		}

		/// <summary>
		/// 读取IO流
		/// </summary>
		/// <param name="stream">当前流</param>
		/// <param name="length">读取大小</param>
		/// <returns>返回字符串</returns>
		public static string ReadString(this Stream stream, long length)
		{
			if (length < 1) return "";
			Byte[] buffer = new Byte[length];
			// Reads until length bytes or the end of the stream, and decodes what was read.
			int read = 0, n;
			while (read < buffer.Length && (n = stream.Read(buffer, read, buffer.Length - read)) > 0) read += n;  //得到流数据
			// Encoding.Default depends on the platform, so the same bytes can decode differently
			// on another machine or runtime.
			return Encoding.Default.GetString(buffer, 0, read); //编码转换
		}
		/// <summary>
		/// 将current当前流转换为字节数组
		/// </summary>
		/// <param name="stream">当前流</param>
		/// <returns></returns>
		public static byte[] ToBytes(this Stream stream)
		{
			// A seekable stream is read in full from the start and then left at position 0,
			// whatever its position was before.
			if (stream.CanSeek)
			{
				byte[] data = new byte[stream.Length];
				// The whole stream is read from its start, however many reads that takes.
				stream.Seek(0, SeekOrigin.Begin);
				int read = 0, n;
				while (read < data.Length && (n = stream.Read(data, read, data.Length - read)) > 0) read += n;
				stream.Seek(0, SeekOrigin.Begin);
				return data;
			}
			else
			{
				// A non-seekable stream is read from its current position to the end, and the
				// array grows by each chunk read.
				byte[] data = new byte[0];
				byte[] byteBuffer = new byte[4096];//4k
				int nRead = 0;
				while ((nRead = stream.Read(byteBuffer, 0, 4096)) > 0)
				{
					int len = data.Length;
					Array.Resize(ref data, data.Length + nRead);
					Array.ConstrainedCopy(byteBuffer, 0, data, len, nRead);
				}
				return data;
			}
		}
		/// <summary>
		/// 将byte[]转换成Stream
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public static Stream BytesToStream(byte[] bytes)
		{
			return new MemoryStream(bytes);
		}

		/// <summary>
		/// 将流转换成文件
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="fileName"></param>
		public static void StreamToFile(Stream stream, string fileName)
		{
			// FileMode.Create truncates an existing file. Copying starts at the stream's current
			// position.
			FileStream fstream = new FileStream(fileName, FileMode.Create);
			BinaryWriter binWriter = new BinaryWriter(fstream);
			byte[] byteBuffer = new byte[4096];//4k

			try
			{
				int nRead;
				while ((nRead = stream.Read(byteBuffer, 0, 4096)) > 0)
				{
					binWriter.Write(byteBuffer, 0, nRead);
				}
			}
			finally
			{
				binWriter.Close();
				fstream.Close();
			}
		}
		/// <summary>
		/// 通过文件名读到Stream文件中
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static Stream FileToStream(string fileName)
		{
			FileStream fstream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			byte[] data = new byte[fstream.Length];
			// The whole file is read into memory and the file is closed, so the returned stream
			// does not keep it open.
			fstream.Read(data, 0, data.Length);
			fstream.Close();
			return new MemoryStream(data);
		}

		/// <summary>
		/// 保存当前字节到磁盘
		/// </summary>
		/// <param name="bytes">字节数组</param>
		/// <param name="fileName">保存</param>
		public static void Save(this byte[] bytes, string fileName)
		{
			// Null or empty data, or a blank name, writes nothing. An existing file is
			// overwritten.
			if (bytes == null || fileName.IsBlank() || bytes.Length < 1) return;
			File.WriteAllBytes(fileName, bytes);
		}

		public static void ByteToImage(byte[] bytes)
		{
		}
		/// <summary>
		/// 对Byte数组进行MD5加密
		/// </summary>
		/// <param name="data"></param>
		/// <returns>返回加密后的16进制的字符串</returns>
		public static string Md5(Byte[] data)
		{
			try
			{
				MD5 md5 = new MD5CryptoServiceProvider();
				byte[] output = md5.ComputeHash(data);
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < output.Length; i++)
				{
					// "x2" gives lowercase hex, 32 characters for an MD5 hash.
					sb.Append(output[i].ToString("x2"));
				}
				return sb.ToString();
			}
			catch (Exception)
			{
				// Any failure, including null data, returns "" instead of throwing.
				return "";
			}
		}

		public static string Md5(Stream data)
		{
			try
			{
				MD5 md5 = new MD5CryptoServiceProvider();
				// Hashes from the stream's current position to its end.
				byte[] output = md5.ComputeHash(data);
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < output.Length; i++)
				{
					sb.Append(output[i].ToString("x2"));
				}
				return sb.ToString();
			}
			catch (Exception)
			{
				return "";
			}
		}
	}
}
