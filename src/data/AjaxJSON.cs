/*
 * Builds the response envelope a server returns to a client: a status code, a message, optional
 * data with a name, and a rel string. Instances are filled through chained setters or the static
 * CreateError and CreateAjaxJson factories. SetStatusCode and the int constructor pull a default
 * message from the per-instance CodeConfig table for known codes. The ToJsonp methods wrap any
 * value in an envelope and, given a valid callback name, turn it into a JSONP call string;
 * otherwise they hand back the envelope object itself.
 */
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using MidaLia;
using MidaLia.json;

namespace MidaLia.data
{
	/**
	 * 封装服务器端对客户端的JSON响应数据的格式。有如下属性
	 * **	statusCode:int 状态码
	 * **	message:String 执行错误消息
	 * **	data:Object 返回结果集
	 *
	 */
	public class AjaxJSON
	{

		/// <summary>
		/// Success reads this field, so only exactly 200 counts as success.
		/// </summary>
		public int statusCode { get; set;}//是	状态码

		/// <summary>
		/// 执行错误消息
		/// </summary>
		public String message { get; set;}//是	执行错误消息
		
		public String rel { get; set;}

		/// <summary>
		/// 业务返回数据
		/// </summary>
		public object data { get; set;}//业务返回数据
		
		/// <summary>
		/// 业务数据描述
		/// </summary>
		public String dataName { get; set;}//业务数据描述

		/// <summary>
		/// 指示请求是否成功,状态码等于200时 true, 其它false
		/// </summary>
		public bool Success
		{
			get
			{
				if (statusCode == 200)
					return true;
				return false;
			}
			// Setting false forces 500; the constructors and setters then store their own code.
			set
			{
				if (value)
					statusCode = 200;
				else
					statusCode = 500;
			}
		}
		/// <summary>
		/// 保存常用错误的默认错误说明
		/// </summary>
		private readonly Dictionary<int, string> CodeConfig = new Dictionary<int, string>()
		{
			{200,"您的执行操作成功"},
			{201,"对不起，数据服务器连接失败"},
			{444,"对不起，请求参数不符合规则"},
			{404,"对不起，您请求访问的资源不存在"},
			{-401,"对不起，您没有相应的请求权限"},
			{400,"对不起, 悲剧真的发生，错误未知 ^.^"},
			{500,"对不起, 程序在执行中发生错误"},
			{601,"对不起，您新增的数据出现历史性重复"},
			{602,"对不起，您修改的数据出现历史性重复"}
		};

		/**
		 * 默认结果(返回ok)
		 */
		public AjaxJSON()
		{
			this.statusCode = 200;
			this.message = "操作成功";
		}


		/// <summary>
		/// An unknown code leaves message null, because only codes in CodeConfig get a default
		/// text: 404 gets the not-found text, while 999 gets none. The Success assignment stores
		/// 500 first, and the next line replaces it with statusCode.
		/// </summary>
		public AjaxJSON(int statusCode) {
            if (statusCode != 200) Success = false;
			this.statusCode = statusCode;
			if (CodeConfig.ContainsKey(statusCode))
			{
				message = CodeConfig[statusCode];
			}
		}

		
		/**
		 * 设置状态码和消息
		 * 
		 * @param code
		 * @param msg
		 */
		public AjaxJSON Set(int code,string msg)
		{
			// The Success assignment is immediately replaced by code, so the stored status is
			// exactly code.
			if (code != 200) Success = false;
			this.statusCode = code;
			this.message = msg;
			return this;
		}

		public int GetStatusCode()
		{
			return this.statusCode;
		}

		public AjaxJSON SetStatusCode(int statusCode)
		{
			// A known code replaces the current message with its default. An unknown one leaves
			// the previous message in place, so callers who want their own text must call
			// SetMessage after this.
			if (statusCode != 200) Success = false;
			this.statusCode = statusCode;
			if (CodeConfig.ContainsKey(statusCode))
			{
				message = CodeConfig[statusCode];
			}
			return this;
		}


		public AjaxJSON SetMessage(String message)
		{
			this.message = message;
			return this;
		}
		public AjaxJSON SetRel(String rel)
		{
			this.rel = rel;
			return this;
		}


		public object GetData()
		{
			return this.data;
		}


		public AjaxJSON SetData(object data)
		{
			this.data = data;
			return this;
		}


		public AjaxJSON SetDataName(String dataName)
		{
			this.dataName = dataName;
			return this;
		}

	
		public AjaxJSON(String message)
		{
			statusCode = 200;
			this.message = message;
		}

		
		/// <summary>
		/// Unlike the int-only constructor, the code is stored as given and CodeConfig is not
		/// consulted.
		/// </summary>
		public AjaxJSON(int status, String message)
		{
			this.message = message;
			this.statusCode = status;
		}


		/// <summary> 
		/// 在data中增加一个值，如果data值不为List的话，将自动构造List
		/// </summary>
		/// <param name="obj"></param>
		public AjaxJSON PushData(object obj)
		{
			// Data becomes a list on demand. Null starts an empty list, a List<object> is appended
			// to, and any other value, other list types included, is wrapped together with the new
			// item. Example: data "a" then PushData("b") gives ["a", "b"].
			if (this.data == null)
			{
				this.data = new List<object>();
			}

			// The check is on the exact runtime type, so a List<string> or a subclass of
			// List<object> is treated as a single value.
			if (this.data.GetType().Equals(typeof(List<object>)))
			{
				((List<object>)this.data).Add(obj);
				return this;
			}
			else
			{
				List<object> list = new List<object>();
				list.Add(this.data);
				list.Add(obj);
                this.data = list;
				return this;

			}

		}

		/// <summary>
		/// 创建一个错误的回复
		/// </summary>
		/// <returns></returns>
		public static AjaxJSON CreateError()
		{
			return CreateError(400);
		}
		/// <summary>
		/// 创建一个错误的回复
		/// </summary>
		/// <returns></returns>
		public static AjaxJSON CreateError(int statusCode)
		{
			// Every result carries code 400; the argument only selects the message. 500 and 400
			// get specific texts, and any other code gets the unknown-error text.
			switch (statusCode)
			{
				case 500:
					return new AjaxJSON(400, "程序运行期运算数据出错");
				case 400:
					return new AjaxJSON(400, "参数不足或者请求检查未通过");
			}
			return new AjaxJSON(400, "未知错误发生,程序未正确执行");
		}


		/// <summary>
		/// 返回一个错误信息的返回对象
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public static AjaxJSON CreateError(string message)
		{
			return new AjaxJSON(400,message);
		}
		/**
		 * 产生返回结果的简易构建方法
		 * @param t_statusCode
		 * @param t_message
		 * @return
		 */
		public static AjaxJSON CreateAjaxJson(Int32 t_statusCode, String t_message)
		{
			// SetMessage runs after SetStatusCode, so t_message overrides the default text for
			// known codes.
			return new AjaxJSON().SetStatusCode(t_statusCode).SetMessage(t_message);
		}

		/**
		 * 产生返回结果的简易构建方法
		 * @param dataName
		 * @param reObject
		 * @return
		 */
		public static AjaxJSON CreateAjaxJson(String dataName, Object reObject)
		{
			return new AjaxJSON().SetDataName(dataName).SetData(reObject);
		}

		/**
		 * 产生返回结果的简易构建方法
		 * @param t_statusCode
		 * @param t_message
		 * @param o
		 * @return
		 */
		public static AjaxJSON CreateAjaxJson(Int32 t_statusCode,String t_message,Object o)
		{
			// A null payload turns the response into a 500 with a server-error message, whatever
			// code and message were passed.
			if (o == null) {
			    t_statusCode = 500;
			    t_message = "服务器错误";
			}
			return new AjaxJSON().SetStatusCode(t_statusCode).SetMessage(t_message).SetData(o).SetDataName("").SetRel("");
		}

		public static AjaxJSON CreateAjaxJson(Int32 t_statusCode, String t_message, Object o,string rel)
		{
		    if (o == null) {
		    t_statusCode = 500;
			t_message = "服务器错误";
			}
			return new AjaxJSON().SetStatusCode(t_statusCode).SetMessage(t_message).SetData(o).SetDataName("").SetRel(rel);
		}


		/// <summary>
		/// Jsonp 输出文本编码
		/// </summary>
		/// <param name="callback">回调函数，为空时忽略回调</param>
		/// <returns></returns>
		public static object ToJsonpText(string callback)
		{
			AjaxJSON json = new AjaxJSON();
			return ToJsonpText(callback, json);
		}

		public static  object ToJsonpText(string callback, object ajaxjson)
		{
			// Anything that is not exactly an AjaxJSON, null included, becomes the data of a fresh
			// 200 envelope.
			if (ajaxjson == null || ajaxjson.GetType() != typeof(AjaxJSON))
			{
				ajaxjson = new AjaxJSON().SetData(ajaxjson);
			}
		
			// An empty or invalid callback returns the envelope object rather than a string, so
			// callers receive two different return types.
			if (string.IsNullOrEmpty(callback) || !IsCallbackName(callback))
			{
				return ajaxjson;
			}
			else
			{
				// Example: callback "cb" gives the text cb( followed by the serialized envelope
				// and ).
				return callback + "(" + Json.toJson(ajaxjson) + ")";
			}
		}

		private static bool IsCallbackName(string callback)
		{
			// Accepts JavaScript-style identifiers, optionally dotted. "jQuery1.done" and "$cb"
			// match, while "a-b" and "x()" do not, so no other text can reach the generated call.
			return Regex.IsMatch(callback, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");
		}
		/// <summary>
		/// Jsonp 输出一个错误的提示
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		public static object ToJsonpError(string callback)
		{
			return ToJsonpText(callback, new AjaxJSON().SetStatusCode(404).SetMessage("数据参数不符规则"));
		}

		/// <summary>
		/// Jsonp 输入一个错误的提示
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="statuscode"></param>
		/// <returns></returns>
		public static object ToJsonpError(string callback, int statuscode)
		{
			// Codes other than 404, 400 and 500 fall back to the single-argument overload, which
			// reports 404.
			if (statuscode == 404)
			{
				return ToJsonpText(callback, new AjaxJSON().SetStatusCode(404).SetMessage("数据记录不存在"));
			}
			else if (statuscode == 400)
			{
				return ToJsonpText(callback, new AjaxJSON().SetStatusCode(400).SetMessage("参数不全"));
			}
			else if (statuscode == 500)
			{
				return ToJsonpText(callback, new AjaxJSON().SetStatusCode(500).SetMessage("程序执行错误"));
			}
			else
				return ToJsonpError(callback);
		}

		public static object ToJsonpError(string callback, int statuscode, string message)
		{
			return ToJsonpText(callback, new AjaxJSON().SetStatusCode(statuscode).SetMessage(message));
		}
	}
}
