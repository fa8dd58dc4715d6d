/*
 * Receives the handle, so it can fetch the image and call DoValid.
 */
namespace BrivaNex.MarketEngines.ValidNum
{
    public interface IValidNumViewer
    {
        bool ShowValidWinAndDoValid(IValidNumHandle validNumHandle, out string msg);
    }
}
