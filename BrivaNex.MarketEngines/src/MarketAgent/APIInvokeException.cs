/*
 * Exception raised when a market API call fails; it carries the ErrorMsg given at construction,
 * and callers can read or replace it through the ErrorMsg property.
 */
using System;
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.MarketEngines.MarketAgent
{
    /// <summary>
    /// Market API方法调用异常类
    /// </summary>
    public class APIInvokeException : Exception
    {
        public APIInvokeException(string message,ErrorMsg errMsg):base(message)
        {
            this.errorMsg = errMsg;
        }

        private ErrorMsg errorMsg;

        public ErrorMsg ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }
    }
}
