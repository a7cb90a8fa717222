/*
 * String extension helpers: blank checks, counting, leading-integer parsing, slicing, MD5 hex
 * digests, DES encryption and decryption with an 8-character key, byte decoding and placeholder
 * substitution. Encrypt and Decrypt normalize the key in the same steps, so text round-trips only
 * when both are given the same key. FindNode forwards to Json.FindNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MidaLia.json;

namespace MidaLia.lang
{
	/// <summary>
	/// 用于字符串处理
	/// </summary>
	public static class Strings
	{
		/// <summary>
		/// 重复次数
		/// </summary>
		/// <param name="str"></param>
		/// <param name="word"></param>
		/// <returns></returns>
		public static int RepeatCount(this string str, string word)
		{
			// Counts non-overlapping ordinal matches: each search restarts after the previous
			// match, so "aaaa" holds "aa" twice, not three times.
			if (str.IsBlank() || word.IsBlank()) return 0;
			int count = 0;
			for (int i = str.IndexOf(word, StringComparison.Ordinal); i > -1; i = str.IndexOf(word, i + word.Length, StringComparison.Ordinal))
			{
				count++;
			}
			return count;
		}
		/// <summary>
		/// 字符串是否为空
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static bool IsBlank(this string str)
		{
			// Only null and empty count as blank; whitespace such as " " does not.
			return string.IsNullOrEmpty(str);
		}
		/// <summary>
		/// 字符串不为空
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static bool HasValue(this string str)
		{
			return !string.IsNullOrEmpty(str);
		}
		/// <summary>
		/// 转换成整数
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static int ToInt(this string str)
		{
			if (str.IsBlank()) return 0;
			// Only leading digits count: "12px" gives 12, while "-5", " 7" and "px12" give 0; more
			// digits than an int can hold make int.Parse throw.
			var r = System.Text.RegularExpressions.Regex.Match(str, @"^(\d+)[\s\S]*$");
			if (r.Success)
			{
				return int.Parse(r.Groups[1].Value);
			}
			return 0;
		}
		/// <summary>
		/// 字符串截取子字符串
		/// </summary>
		/// <param name="str">mystring</param>
		/// <param name="start">start index </param>
		/// <param name="end">end index</param>
		/// <returns></returns>
		public static string SubString(string str, int start, int end)
		{
			if (String.IsNullOrEmpty(str)) return "";
			// end is exclusive, so ("hello", 1, 3) gives "el"; indexes outside the string throw
			// ArgumentOutOfRangeException.
			return str.Substring(start, end - start);
		}
		/// <summary>
		/// 判断对象 是否为字符串
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static bool isBlank(this object obj)
		{
			// Any object whose ToString is null or empty counts as blank.
			if (obj == null) return true;
			string str = obj.ToString();
			return String.IsNullOrEmpty(str);
		}
		/// <summary>
		/// 去除长度
		/// </summary>
		/// <param name="str"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		public static string RightLess(string str, int len)
		{
			if (String.IsNullOrEmpty(str)) return "";
			// Removes len characters from the end only when the string is longer: ("abcdef", 2)
			// gives "abcd", while ("ab", 2) gives an empty string.
			if (!(str.Length > len)) return "";
			return str.Remove(str.Length - len);
		}
		/// <summary>
		/// 对字符串进行MD5加密
		/// </summary>
		/// <param name="str"></param>
		/// <returns>返回加密后的16进制的字符串</returns>
		public static string Md5(string str)
		{
			// Bytes come from Encoding.Default, so the digest of non-ASCII text depends on the
			// runtime's default encoding; a null string throws.
			byte[] s = Encoding.Default.GetBytes(str);
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] output = md5.ComputeHash(s);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < output.Length; i++)
			{
				// Each hash byte becomes two lowercase hex digits, giving 32 characters for the
				// 16-byte MD5 hash.
				sb.Append(output[i].ToString("x2"));
			}
			return sb.ToString();
		}


		/// <summary>
		/// 内容加密（秘钥长度8，如果大于8自动截取,少于补i)
		/// </summary>
		/// <param name="pToEncrypt"></param>
		/// <returns></returns>
		public static string Encrypt(string pToEncrypt)
		{
			return Encrypt(pToEncrypt, "");
		}
		/// <summary>
		/// 内容加密（秘钥长度8，如果大于8自动截取,少于补i)
		/// </summary>
		/// <param name="pToEncrypt"></param>
		/// <param name="sKey">秘钥 定长=8</param>
		/// <returns></returns>
		public static string Encrypt(string pToEncrypt, string sKey)
		{
			// Empty input gives null here, while Decrypt gives an empty string for empty input.
			if (String.IsNullOrEmpty(pToEncrypt)) return null;
			// An empty key falls back to a fixed built-in key; longer keys keep their first 8
			// characters and shorter ones are padded with i, so "abc" becomes "abciiiii".
			if (String.IsNullOrEmpty(sKey)) sKey = "CHANGEME";
			if (sKey.Length > 8) sKey = sKey.Substring(0, 8);
			if (sKey.Length < 8) while (8 - sKey.Length > 0) sKey += "i";
			using DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			byte[] inputByteArray = Encoding.UTF8.GetBytes(pToEncrypt);
			// DES needs an 8-byte key; the same bytes serve as key and IV, and ASCII turns any
			// non-ASCII key character into '?'.
			des.Key = Encoding.ASCII.GetBytes(sKey);
			des.IV = Encoding.ASCII.GetBytes(sKey);
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			using CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
			cs.Write(inputByteArray, 0, inputByteArray.Length);
			// FlushFinalBlock writes the padded last block; without it the output would lack its
			// final block.
			cs.FlushFinalBlock();
			cs.Close();
			// ToArray still works on the MemoryStream after the CryptoStream has closed it.
			string str = Convert.ToBase64String(ms.ToArray());
			ms.Close();
			return str;
		}

		public static string FromByte(byte[] bytes)
		{
			// Null or empty arrays give an empty string; other bytes decode with the default
			// encoding.
			if (bytes == null || bytes.Length < 1) return "";
			return Encoding.Default.GetString(bytes);
		}

		public static string FromByte(byte[] bytes, string charsetName)
		{
			// The named encoding must exist; unlike the other overload, this one does not check
			// for a null array.
			return Encoding.GetEncoding(charsetName).GetString(bytes);
		}

		/// <summary>
		/// 内容解密(key自动截取前8位)
		/// </summary>
		/// <param name="pToDecrypt"></param>
		/// <returns></returns>
		public static string Decrypt(string pToDecrypt)
		{
			return Decrypt(pToDecrypt, "");
		}

		/// <summary>
		/// 内容解密(key自动截取前8位)
		/// </summary>
		/// <param name="pToDecrypt"></param>
		/// <param name="sKey">秘钥 定长=8</param>
		/// <returns></returns>
		public static string Decrypt(string pToDecrypt, string sKey)
		{
			// Any failure, such as bad base64, a wrong key or bad padding, is caught and returns
			// an empty string.
			try
			{
				if (String.IsNullOrEmpty(pToDecrypt)) return "";
				// Key handling matches Encrypt step for step, which is what lets the two
				// round-trip.
				if (String.IsNullOrEmpty(sKey)) sKey = "CHANGEME";
				if (sKey.Length > 8) sKey = sKey.Substring(0, 8);
				if (sKey.Length < 8) while (8 - sKey.Length > 0) sKey += "i";
				byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
				using DESCryptoServiceProvider des = new DESCryptoServiceProvider();
				des.Key = Encoding.ASCII.GetBytes(sKey);
				des.IV = Encoding.ASCII.GetBytes(sKey);
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				using CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
				cs.Write(inputByteArray, 0, inputByteArray.Length);
				cs.FlushFinalBlock();
				cs.Close();
				string str = Encoding.UTF8.GetString(ms.ToArray());
				ms.Close();
				return str;
			}
			catch (Exception)
			{
				return "";
			}
		}

		public static string Mapping(this string oldStr, string keyword, string value)
		{
			if (oldStr.IsBlank()) return "";
			// Three placeholder forms are replaced in turn: @@key@@, ${key} and &key followed by a
			// space, which is kept; "&id x" with value 7 gives "7 x", but an &id at the very end
			// of the text stays.
			oldStr = oldStr.Replace("@@" + keyword + "@@", value);
			oldStr = oldStr.Replace("${" + keyword + "}", value);
			oldStr = oldStr.Replace("&" + keyword + " ", value + " ");
			return oldStr;
		}

		public static string Mapping<T>(this string oldStr, Dictionary<string, T> dic)
		{
			// Keys are collected from the text itself and each is filled from dic through
			// Core.GetString. The @@ pass runs first, then ${}, then &, and each pass matches on
			// the text the earlier passes produced.
			var sgr = System.Text.RegularExpressions.Regex.Matches(oldStr, @"@@(\w*)@@");
			foreach (System.Text.RegularExpressions.Match r in sgr)
			{
				if (r.Success)
				{
					for (int i = 1; i < r.Groups.Count; i++)
					{
						var key = r.Groups[i].Value;
						oldStr = oldStr.Replace("@@" + key + "@@", Core.GetString(dic, key, true));
					}
				}
			}
			System.Text.RegularExpressions.MatchCollection mgr = System.Text.RegularExpressions.Regex.Matches(oldStr, @"\$\{(\w*)}");
			foreach (System.Text.RegularExpressions.Match r in mgr)
			{
				if (r.Success)
				{
					for (int i = 1; i < r.Groups.Count; i++)
					{
						var key = r.Groups[i].Value;
						oldStr = oldStr.Replace("${" + key + "}", Core.GetString(dic, key, true));
					}
				}
			}
			// This pattern also finds &key at the end of the text, but the replacement needs a
			// following space, so such a key is left as it is.
			System.Text.RegularExpressions.MatchCollection ngr = System.Text.RegularExpressions.Regex.Matches(oldStr, @"&(\w*)\b");
			foreach (System.Text.RegularExpressions.Match r in ngr)
			{
				if (r.Success)
				{
					for (int i = 1; i < r.Groups.Count; i++)
					{
						var key = r.Groups[i].Value;
						oldStr = oldStr.Replace("&" + key + " ", Core.GetString(dic, key, true) + " ");
					}
				}
			}
			return oldStr;
		}

		/// <summary>
		/// 从Json字符串中找到需要的节点值
		/// </summary>
		/// <param name="jsonText">Json话字符串</param>
		/// <param name="xpath">节点路劲</param>
		/// <returns></returns>
		public static string FindNode(this string jsonText, string xpath)
		{
			// Extension form of Json.FindNode, so text.FindNode("a.b") follows the same path
			// rules.
			return Json.FindNode(jsonText, xpath);
		}
	}
}
