/*
 * Turns an HTTP request into the argument array for a handler method described by a UrlMapping.
 * ForRequestParams gathers a JSON body, then query-string and form fields into one Record and
 * passes it to MappingRequestParam. That method walks the handler's parameters in declaration
 * order and fills each by its type, so names in the request must match parameter names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Reflection;
using System.Web;
using MidaLia.lang;
using MidaLia.web;
using MidaLia.data;
using MidaLia.ioc;
using MidaLia.json;
using System.Text.RegularExpressions;

namespace MidaLia.web
{
    public class ArgumentMaps
    {
        #region MappingRequestParam 映射参数
        public static object[] ForRequestParams(UrlMapping um, HttpContext context)
        {
            var record = new Record();
            var type = context.Request.ContentType;
            // The body is parsed only when the content type mentions json, javascript or midalia;
            // otherwise the Record starts empty.
            if (Regex.IsMatch(type, "(json)|(javascript)|(midalia)"))
            {
                string content = Strings.FromByte(context.Request.BinaryRead(context.Request.TotalBytes));
                record =  content.fromJson<Record>();
            }
            var query = context.Request.QueryString.Keys;
            // Query-string and then form values are put into the same Record after the body's
            // fields.
            foreach (var q in query)
            {
                record.Put((string)q, context.Request.QueryString[(string)q]);
            }
            var pform = context.Request.Form.Keys;
            foreach (var p in pform)
            {
                record.Put((string)p, context.Request.Form[(string)p]);
            }
            return MappingRequestParam(um, record);
        }
        /// <summary>
        /// 从请求中映射参数值
        /// </summary>
        /// <param name="record">内容参数</param>
        /// <returns></returns>
        public static object[] MappingRequestParam(UrlMapping um,Record record)
        {
            MethodInfo funInfo = um.Funinfo;
            ParameterInfo[] funParams = funInfo.GetParameters();
            object[] paramValArray = new object[funParams.Length];
            int paramStartNumber = 0;
            // FirstAny fills the first parameter even if no key carries its name: on a copy
            // without the "callback" and "_" keys, a key matching the name is used, else the first
            // entry by position. A null or empty record leaves the first parameter to the loop.
            if (um.FirstAny && paramValArray.Length > 0)
            {
                if (record != null && record.Count > 0)
                {
                    var recordClone = record.Clone();
                    recordClone.Filter("callback,_");
                    var key = recordClone.HaveKey(funParams[0].Name);
                    if (key.HasValue()) paramValArray[0] = recordClone.Get(key , true, funParams[0].ParameterType );
                    else paramValArray[0] = recordClone.Get(0, funParams[0].ParameterType);
                    paramStartNumber = 1;
                }
            }
            // Starts at 1 when the first parameter was already filled above.
            for (int i = paramStartNumber; i < funParams.Length; i++)
            {
                ParameterInfo pinfo = funParams[i];
                Type type = funParams[i].ParameterType;
                // Value types begin at their default, so a missing request value gives 0 or false
                // instead of null.
                if (type.IsValueType)
                    paramValArray[i] = Activator.CreateInstance(type);
                string paraName = pinfo.Name;
               
                // Branch order matters: each branch sets isComplete, so string must be handled
                // before the general class branch and int before the general value-type branch.
                bool isComplete =false;
                if (type == typeof(HttpContext))
                {
                    paramValArray[i] = HttpContext.Current;
                    isComplete = true;
                }
                if (!isComplete && type == typeof(HttpPostedFile))
                {
                    paramValArray[i] = HttpContext.Current.Request.Files[paraName];
                    isComplete = true;
                }
                if (!isComplete && type == typeof(string))
                {
                    if (record != null) paramValArray[i] = record.GetString(paraName, true);
                    isComplete = true;
                }

                if (!isComplete && type == typeof(int))
                {
                    if (record != null) paramValArray[i] = record.GetInt(paraName, true);
                    isComplete = true;
                }
                // Reached by structs and enums other than int.
                if (!isComplete && (!type.IsInterface && !type.IsClass))
                {
                    // Other value types such as bool, long, enums or nullables are converted from the
                    // raw value; an absent value keeps the type's default.
                    object value = record == null ? null : record.Get(paraName, true);
                    Type target = Nullable.GetUnderlyingType(type) ?? type;
                    if (value != null) paramValArray[i] = target.IsEnum ? Enum.Parse(target, value.ToString(), true) : Convert.ChangeType(value, target);
                    isComplete = true;
                }
                if (!isComplete && typeof(Dictionary<string,object>).IsAssignableFrom(type))
                {
                    if (record != null)
                    {
                        string jsonData = record.GetString(paraName);
                        paramValArray[i] = Json.fromJson<Record>(jsonData);
                    }
                    isComplete = true;
                }
                // Any other class is read from a JSON string under the parameter name and
                // converted by Core.ToClass; interface types match no branch and stay null.
                if (!isComplete && type.IsClass)
                {
                    if (record != null)
                    {
                        string jsonData = record.GetString(paraName);
                        Record jsonRecord = Json.fromJson<Record>(jsonData);
                        paramValArray[i] = Core.ToClass<object>(jsonRecord, type);
                    }
                    isComplete = true;
                }
            }
            return paramValArray;
        }
        #endregion
    }
}
