/*
 * Writes results to the current HTTP response, most of them wrapped in an AjaxJSON envelope
 * carrying a status code and message. The message, JSON, error and relogin helpers all end in
 * reply(obj, response), which writes a string as it is and serializes any other object to JSON.
 * JSONP helpers wrap the JSON in a call to a caller-given function name once that name passes
 * IsCallbackName. AddHead and PushMsg write headers or flushed text directly.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using MidaLia.lang;
using MidaLia.data;
using MidaLia.json;

namespace MidaLia.web
{
    /// <summary>
    /// 发出http请求
    /// </summary>
    public class Reply
    {
        /// <summary>
        /// 返回会话过期并要求重新登陆
        /// </summary>
        public static void replyRelogin()
        {
            // -401 is the status this code uses for an expired or missing login.
            Reply.replyMsg(-401, "请重新登陆,或者登陆已经过期");
        }

        /// <summary>
        /// 返回会话过期并要求重新登陆
        /// </summary>
        public static void replyRelogin(string callback)
        {
            Reply.replyJsonp(callback, -401, "请重新登陆,或者登陆已经过期");
        }

        #region 消息类型回复
        /// <summary>
        /// 用消息的方式回复一定的状态
        /// </summary>
        /// <param name="statusCode">状态码</param>
        /// <param name="messageText">回复的文字</param>
        public static void replyMsg(int statusCode, string messageText)
        {
            Reply.reply(new AjaxJSON(statusCode, messageText));
        }

        public static void replyMsg(string messageText)
        {
            Reply.reply(new AjaxJSON(messageText));
        }
        #endregion

        #region jsonp 回复
        public static void replyJsonp(string callback, int statusCode,string msg)
        {
            AjaxJSON bk = new AjaxJSON(statusCode, msg);
            // An empty or non-identifier callback falls back to a plain JSON message, so only a
            // valid name is placed before the parenthesis.
            if (String.IsNullOrEmpty(callback) || !IsCallbackName(callback))
            {
                Reply.replyMsg(statusCode, msg);
            }
            else
            {
                reply(callback + "(" + bk.toJson() + ")");
            }
        }
        public static void replyJsonp(string callback, object data)
        {
            // Only a non-empty invalid name falls back to plain JSON; an empty callback is still
            // passed to ToJsonpText.
            if (!String.IsNullOrEmpty(callback) && !IsCallbackName(callback))
            {
                Reply.reply(data);
                return;
            }
            Reply.reply(AjaxJSON.ToJsonpText(callback, data));
        }

        private static bool IsCallbackName(string callback)
        {
            // Accepts identifiers and dotted paths such as "cb" or "app.done"; each part may use
            // letters, digits, "_" and "$" but not start with a digit.
            return Regex.IsMatch(callback, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
        }
        #endregion

        #region json 回复
        public static void replyJson(object obj)
        {
            AjaxJSON bk = new AjaxJSON(200,"操作成功");
            bk.SetData(obj);
            Reply.reply(bk);
        }

        public static void replyError(int code,string message)
        {
            AjaxJSON bk = new AjaxJSON(code, message);
            Reply.reply(bk);
        }
        public static void replyError()
        {
            AjaxJSON bk = new AjaxJSON(400, "操作失败");
            bk.SetRel(HttpContext.Current.Request.RawUrl);
            Reply.reply(bk);
        }
        #endregion

        #region reply 回复数据
        /// <summary>
        /// 回复文字信息
        /// </summary>
        public static void reply(object obj)
        {
            Reply.reply(obj, null);
        }

        /// <summary>
        /// 回复文字信息
        /// </summary>
        public static void reply(object obj, HttpResponse response)
        {
            if (response == null) response = HttpContext.Current.Response;
            // Compares the full type name in lower case, so only System.String is written raw.
            string r = obj.GetType().ToString().ToLower();
            switch (r)
            {
                case "system.string":
                    response.Write(obj);
                    break;
                default:
                    response.Write(obj.toJson());
                    break;
            }
        }
        #endregion

        #region add 填充信息 
        /// <summary>
        /// 添加头部信息
        /// </summary>
        public static void AddHead(string name, string value)
        {
            Reply.AddHead(HttpContext.Current.Response, name, value);
        }
        public static void AddHead(HttpResponse response, string name,string value)
        {
            response.AddHeader(name, value);
        }
        #endregion

        public static void PushMsg(string message)
        {
            PushMsg(HttpContext.Current.Response, message);
        }
        public static void PushMsg(HttpResponse response, string message)
        {
            // Flushing after each message sends it to the client at once; "<br>" separates
            // messages as HTML line breaks.
            response.Write(message + "<br>");
            response.Flush();
        }
    }
}
