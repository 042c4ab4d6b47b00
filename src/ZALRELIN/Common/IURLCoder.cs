/*
 * Adds or removes percent-encoding in text, as used in URLs.
 */
namespace ZALRELIN.Common
{
    public interface IURLCoder
    {
        string RemovingPercentEncoding(string txt);
        string AddingPercentEncoding(string txt);
    }
}
