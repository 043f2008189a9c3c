/*
 * Newtonsoft.Json serialization to and from plain streams or Thinktecture IStream wrappers, or to
 * a string, with optional serializer settings and a leaveOpen flag on writes.
 */
using System.IO;
using Newtonsoft.Json;
using Thinktecture.IO;

namespace Evvovik.Json
{
    public interface IJsonUtility
    {
        void Serialize<T>(IStream destStream, T data, JsonSerializerSettings jsonSettings = null, bool leaveOpen = false);
        void Serialize<T>(Stream destStream, T data, JsonSerializerSettings jsonSettings = null, bool leaveOpen = false);

        string Serialize<T>(T data, JsonSerializerSettings jsonSettings = null, bool leaveOpen = false);

        T Deserialize<T>(Stream sourceStream, JsonSerializerSettings jsonSettings = null);


        T Deserialize<T>(IStream sourceStream, JsonSerializerSettings jsonSettings = null);

    }
}
