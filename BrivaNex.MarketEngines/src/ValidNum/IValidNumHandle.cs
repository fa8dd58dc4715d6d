/*
 * For one Market, supplies an image and checks an entered string, returning success and a message.
 */
using System.Drawing;
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.MarketEngines.ValidNum
{
    public interface IValidNumHandle
    {
        Market Market { get; }

        Image GetValidPic();

        bool DoValid(string validNum, out string msg);
    }
}
