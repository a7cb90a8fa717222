/*
 * Carries the outcome of an operation as a success flag, a message and optional data. Its
 * chainable Ok and Error methods update the flag in place.
 */
using System;

namespace MidaLia.data
{
    public class Receipt
    {
        // 获取或设置消息内容
        public string Message { get; set; }

        // 获取或设置一个值，指示执行是否成功
        public bool Result { get; set; }

        public object Data { get; set; }

        //
        // 摘要:
        //     实例化一个 Receipt 消息对象
        public Receipt()
        {
            this.Result = true;
            this.Message = "";
        }

        //
        // 摘要:
        //     实例化一个有初始化消息的 Receipt 对象
        //
        // 参数:
        //   msg:
        //     消息内容
        public Receipt(string msg)
        {
            // A message alone is taken as a failure text, so Result is false here.
            this.Result = false;
            this.Message = msg;
        }


        //
        // 摘要:
        //     实例化一个有初始化消息和result值的 Receipt 对象
        //
        // 参数:
        //   result:
        //     执行结果成功与否
        //
        //   message:
        //     执行消息
        public Receipt(bool result, string message)
        {
            this.Result = result;
            this.Message = message;
        }


        //
        // 摘要:
        //     实例化一个有初始化 result值的 Receipt 对象
        //
        // 参数:
        //   result:
        //     执行结果成功与否
        //
        public Receipt(bool result)
        {
            this.Result = (result);
            // A failed result gets a generic error message, and a successful one an empty message.
            if (result)
                this.Message = "";
            else this.Message = "执行错误";
        }



        public Receipt setData(object obj)
        {
            this.Data = obj;
            return this;
        }
        //
        // 摘要:
        //     判断执行结果是否成功
        //
        // 返回结果:
        //     判断执行结果是否成功
        public bool IsSuccess()
        {
            return Result;
        }

        public Receipt Error(String message)
        {
            this.Message = message;
            this.Result = false;
            return this;
        }

        public Receipt Error()
        {
            // Any existing message is replaced with a generic error text.
            this.Message = "出现错误";
            this.Result = false;
            return this;
        }

        public Receipt Ok()
        {
            // Ok keeps the current message, so text set by an earlier Error remains after
            // switching to success.
            this.Result = true;
            return this;
        }

        public Receipt Ok(Object d)
        {
            this.Result = true;
            this.Data = d;
            return this;
        }
    }

}
