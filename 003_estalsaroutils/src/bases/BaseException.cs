/*
 * Abstract exception base that carries a numeric Code with the message; the message-only
 * constructor leaves Code at zero.
 */
using System;

namespace es.talsaro.utils.bases
{
    public abstract class BaseException : Exception
    {
        public int Code { get;  private set; }

        public  BaseException(int code, string message) : base(message)
        {
            Code = code;
        }

        public BaseException(string message) : base(message) { }
    }
}
