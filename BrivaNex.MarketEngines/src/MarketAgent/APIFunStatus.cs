/*
 * Holds whether an API function is available and the last ErrorMsg it reported; both properties
 * are plain read/write wrappers over private fields, which stay false and null until assigned.
 */
namespace BrivaNex.MarketEngines.MarketAgent
{
    using BrivaNex.MarketEngines.Model;

    public class APIFunStatus
    {
        private bool available;

        private ErrorMsg lastErrorMsg;

        public bool Available
        {
            get
            {
                return this.available;
            }
            set
            {
                this.available = value;
            }
        }

        public ErrorMsg LastErrorMsg
        {
            get
            {
                return this.lastErrorMsg;
            }
            set
            {
                this.lastErrorMsg = value;
            }
        }
    }
}
