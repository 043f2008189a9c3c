/*
 * Maps a file name to a MIME type string.
 */
namespace Evvovik.Web
{
    public interface IMimeTypeLookup
    {
        string GetMimeType(string fileName);
    }
}
