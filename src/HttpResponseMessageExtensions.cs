namespace Evvovik
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Thinktecture;
    using Thinktecture.Net.Http;

    /// <summary>
    /// Provides extension methods for the <see cref="HttpResponseMessage"/> type.
    /// </summary>
    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Reads an object from JSON async from the given content.
        /// </summary>
        /// <typeparam name="T">Type of the object to deserialize.</typeparam>
        /// <param name="content">The content.</param>
        /// <returns>Returns a task which returns an object of type <typeparamref name="T"/>.</returns>
        public static Task<T> ReadAsJsonAsync<T>(this IHttpContent content)
        {
            // Unwraps the abstraction to the underlying HttpContent so both overloads share one
            // deserialization path.
            return content.ToImplementation().ReadAsJsonAsync<T>();
        }

        /// <summary>
        /// Reads an object from JSON async from the given content.
        /// </summary>
        /// <typeparam name="T">Type of the object to deserialize.</typeparam>
        /// <param name="content">The content.</param>
        /// <returns>Returns a task which returns an object of type <typeparamref name="T"/>.</returns>
        public static async Task<T> ReadAsJsonAsync<T>(this HttpContent content)
        {
            // Checked before the await so a null argument fails here rather than inside the string
            // read.
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            // The whole body is buffered as a string before parsing. An empty or "null" body
            // yields the default of T rather than an exception.
            return JsonConvert.DeserializeObject<T>(await content.ReadAsStringAsync());
        }
    }
}
