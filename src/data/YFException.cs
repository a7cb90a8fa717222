/*
 * Exception type that carries only a message, passed to Exception.
 */
using System;

namespace MidaLia.data
{
    public class YFException : System.Exception
    {
        public YFException(string message):base(message)
        {
        }
    }
}
