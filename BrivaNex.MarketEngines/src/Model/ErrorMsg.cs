/*
 * Describes one failed exchange call: a code, a message, the market and method that failed, when
 * the record was made and the raw response text. Static factories build the generic failure kinds,
 * and each one fills in a default message when none is given. IsServerKnowServer separates those
 * generic kinds from every other code, so callers can tell an error reported by the exchange apart
 * from request, format and parsing failures.
 */
using System;

namespace BrivaNex.MarketEngines.Model
{
    public class ErrorMsg
    {

        /// <summary>
        /// The five generic codes below cover request failures, unknown and format errors on the
        /// server side, and unknown and parse errors on the client side. IsServerKnowServer treats
        /// any code outside this set as a known server code.
        /// </summary>
        public const string ServerWebRequestErrorCode = "-C00000";
        public const string ServerUnKonwErrorCode = "-C00100";
        public const string ClientUnKonwErrorCode = "-C00200";
        public const string ServerDataFormatErrorCode = "-C00110";
        public const string ClientDataParseErrorCode = "-C00210";
        private string code;
        private string message;
        private string id;
        private string marketCode;
        private string method;
        /// <summary>
        /// Set when the record is constructed, so every factory result carries its creation time
        /// unless Date is overwritten later.
        /// </summary>
        private DateTime date = DateTime.Now;
        private string receivedData;
        public string Code
        {
            get
            {
                return code;
            }

            set
            {
                code = value;
            }
        }

        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }

        public string Id
        {
            get
            {
                return id;
            }

            set
            {
                id = value;
            }
        }

        public string MarketCode
        {
            get
            {
                return marketCode;
            }

            set
            {
                marketCode = value;
            }
        }

        public string Method
        {
            get
            {
                return method;
            }

            set
            {
                method = value;
            }
        }

        public DateTime Date
        {
            get
            {
                return date;
            }

            set
            {
                date = value;
            }
        }

        public string ReceivedData
        {
            get
            {
                return receivedData;
            }

            set
            {
                receivedData = value;
            }
        }

        /// <summary>
        /// Uses a fixed code outside the generic five, so IsServerKnowServer returns true for it.
        /// No received data is stored.
        /// </summary>
        public static ErrorMsg NewInvalidIdOrPwdError (string marketCode, string method)
        {
            return new ErrorMsg () { marketCode = marketCode, method = method, message = "无效的用户名或密码", code = "-32006" };
        }

        /// <summary>
        /// This factory and those below replace a null or empty message with their own default
        /// text, so Message is never empty on these records. receivedData is kept exactly as given.
        /// </summary>
        public static ErrorMsg NewServerWebRequestError (string marketCode, string method, string message, string receivedData)
        {
            return new ErrorMsg () { marketCode = marketCode, method = method, message = string.IsNullOrEmpty (message) ? "服务端未知错误" : message, receivedData = receivedData, code = ServerWebRequestErrorCode };
        }

        public static ErrorMsg NewServerUnKnowError (string marketCode, string method, string message, string receivedData)
        {
            return new ErrorMsg () { marketCode = marketCode, method = method, message = string.IsNullOrEmpty (message) ? "服务端未知错误" : message, receivedData = receivedData, code = ServerUnKonwErrorCode };
        }

        public static ErrorMsg NewServerDataFormatError (string marketCode, string method, string message, string receivedData)
        {
            return new ErrorMsg () { marketCode = marketCode, method = method, message = string.IsNullOrEmpty (message) ? "服务端数据格式错误" : message, receivedData = receivedData, code = ServerDataFormatErrorCode };
        }

        public static ErrorMsg NewClientUnKnowError (string marketCode, string method, string message, string receivedData)
        {
            return new ErrorMsg () { marketCode = marketCode, method = method, message = string.IsNullOrEmpty (message) ? "客户端未知错误" : message, receivedData = receivedData, code = ClientUnKonwErrorCode };
        }

        public static ErrorMsg NewClientDataParseError (string marketCode, string method, string message, string receivedData)
        {
            return new ErrorMsg () { marketCode = marketCode, method = method, message = string.IsNullOrEmpty (message) ? "客户端数据解析错误" : message, receivedData = receivedData, code = ClientDataParseErrorCode };
        }

        /// <summary>
        /// Returns true for any code that is not one of the five generic codes, a null code
        /// included. errorMsg itself must not be null, or the field read throws.
        /// </summary>
        public static bool IsServerKnowServer (ErrorMsg errorMsg)
        {
            return !(errorMsg.code == ClientDataParseErrorCode || errorMsg.code == ClientUnKonwErrorCode || errorMsg.code == ServerUnKonwErrorCode || errorMsg.code == ServerDataFormatErrorCode || errorMsg.code == ServerWebRequestErrorCode);
        }
    }
}
