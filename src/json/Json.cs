/*
 * Static JSON helpers built mainly on JavaScriptSerializer, with one DataContractJsonSerializer
 * path. toJson and fromJson are the core pair. fromFile cleans a script-like file into parseable
 * text. JsonText builds a Record from parallel names and values. FindNode walks a dotted or
 * slashed path by parsing each level back through fromJson. Most failures become empty or default
 * results rather than exceptions.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using MidaLia.data;
using MidaLia.lang;

namespace MidaLia.json
{
	/// <summary>
	/// JSON对象基本功能
	/// </summary>
	public class Json : IJson
	{
		/// <summary>
		/// 将对象转换为JSON
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static string toJson(object obj)
		{
			// Null gives an empty string and a string is returned as is, not quoted, so already
			// serialized text passes through unchanged.
			if (obj == null) return "";
			if (obj is string) return (string)obj;
			JavaScriptSerializer oSerializer = new JavaScriptSerializer();
			// Raising the limit to int.MaxValue keeps large objects from tripping the serializer's
			// default length limit.
			oSerializer.MaxJsonLength = int.MaxValue;
			return oSerializer.Serialize(obj);
		}

		/// <summary>
		/// JSON源串
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <returns></returns>
		public static T fromJson<T>(string source)
		{
			try
			{
				// Empty input, text not wrapped in matching braces or brackets, and any parse
				// error all yield default(T); the text is not trimmed, so a leading space also
				// gives default.
				if (string.IsNullOrEmpty(source)) return default;
				if ((source.StartsWith("{") && source.EndsWith("}"))
					|| (source.StartsWith("[") && source.EndsWith("]")))
				{
					return new JavaScriptSerializer().Deserialize<T>(source);
				}
				return default;
			}
			catch (Exception)
			{
				return default;
			}
		}

		/// <summary>
		/// JSON字符串转实体--反射方式
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="szJson"></param>
		/// <returns></returns>
		public static T ParseFromJson<T>(string szJson)
		{
			using MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(szJson));
			// Unlike fromJson, this path throws on bad input, and a null szJson fails in GetBytes.
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
			return (T)serializer.ReadObject(ms);
		}

		/// <summary>
		/// 从文件中读取Json
		/// </summary>
		/// <param name="path">文件路径</param>
		/// <returns>返回去除{} 或者 [] 里面的内容</returns>
		public static string fromFile(string path)
		{
			string txt = "";
			if (File.Exists(path))
			{
				var sr = new StreamReader(path, Encoding.UTF8);
				txt = sr.ReadToEnd();
				sr.Close();
			}
			// A missing or empty file gives null, not an empty string.
			if (string.IsNullOrEmpty(txt)) return null;
			txt = txt.Trim();
			//处理var
			string pt = @"^\s*(var)\s*\w*\s*=\s*(\{|\[)";
			// A leading assignment such as var cfg = { is cut back to the opening brace or
			// bracket.
			if (Regex.IsMatch(txt, pt))
				txt = Regex.Replace(txt, @"^\s*(var)\s*\w*\s*=", "");
			txt = txt.Trim();
			//去除注释,引号中的//保留
			txt = Regex.Replace(txt, @"(""(?:[^""\\]|\\.)*""|'(?:[^'\\]|\\.)*')|//.+\n", m => m.Groups[1].Success ? m.Value : "");
			// Newlines are dropped only after line comments are gone, because removing a line
			// comment depends on its trailing newline.
			txt = txt.Replace("\n", "");
			txt = Regex.Replace(txt, @"/\*[\s\S]*?\*/", "", RegexOptions.Multiline);
			return txt.Trim();
		}
		/// <summary>
		/// 列子：var jsonTest = Json.JsonText("name,age","tom",24)
		/// </summary>
		/// <param name="name">名称，多个名称用,分割</param>
		/// <param name="value">值，用法是多个相对应</param>
		/// <returns>返回拼装后的json字符串</returns>
		public static string JsonText(string name, params object[] value)
		{
			// Names and values pair by position and the shorter side sets the count: ("name,age",
			// "tom") puts only name, and an empty value list returns an empty string.
			string[] n = name.Split(',');
			int nlen = value.Length;
			int len = lang.Math.Min(new int[] { n.Length, nlen });
			if (len < 1) return "";
			Record rec = new Record();
			for (int i = 0; i < len; i++)
			{
				rec.Put(n[i], value[i]);
			}
			return Json.toJson(rec);
		}

        /// <summary>
        /// 从Json字符串中找到需要的节点值
        /// </summary>
        /// <param name="jsonText">Json话字符串</param>
        /// <param name="xpath">节点路劲</param>
        /// <returns></returns>
        public static string FindNode(string jsonText, string xpath)
        {
            if (Strings.IsBlank(jsonText) || Strings.IsBlank(xpath)) return "";
            Record rec = fromJson<Record>(jsonText);
            if (rec == null) return "";
            //处理xpath语法
            xpath = Regex.Replace(xpath.Trim(), @"(^(/|\.)|((/|\.)$))", "");
            string[] words = Regex.Split(xpath, @"\.|/");
            if (words.Length == 1)
            {
                return rec.GetString(words[0]);
            }
            else
            {
                string resultJson = "";
                foreach (string cw in words)
                {
                    if (Strings.IsBlank(cw))
                    {
                        continue;
                    }
                    if (rec == null)
                        return "";
                    // Each step reads the next key as text and parses that text again as a Record
                    // for the following key. A blank value, or text that is not object JSON, ends
                    // the walk with an empty string; otherwise the last text read is returned.
                    resultJson = rec.GetString(cw);
                    if (Strings.IsBlank(resultJson))
                        return "";
                    rec = fromJson<Record>(resultJson);
                }
                return resultJson;
            }
        }
    }
}
