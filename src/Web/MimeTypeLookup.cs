using System;
using HeyRed.Mime;

namespace Evvovik.Web
{
    /// <summary>
    /// Looks the MIME type up by the file name's extension; an unknown one gives
    /// application/octet-stream.
    /// </summary>
    public class MimeTypeLookup : IMimeTypeLookup
    {
        public string GetMimeType(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            return MimeTypesMap.GetMimeType(fileName);
        }
    }
}
