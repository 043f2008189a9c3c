// Stand-in for the server that answers Server/IsService for ServiceConnectivity, which is not to be
// had here. It answers JSON true when the service name asked for is its own, false when it is not.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ServiceStub
{
    public sealed class ServiceStubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _serviceName;
        private readonly string _path;

        /// <summary>
        /// Starts serving at the base address, for example http://127.0.0.1:5000/.
        /// </summary>
        public ServiceStubServer(string baseAddress, string serviceName)
        {
            _serviceName = serviceName ?? throw new ArgumentNullException(nameof(serviceName));
            _path = new Uri(baseAddress).AbsolutePath + "Server/IsService";
            _listener.Prefixes.Add(baseAddress);
            _listener.Start();
            _ = ServeAsync();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var serviceName = context.Request.QueryString["serviceName"];
            var fingerprint = context.Request.QueryString["fingerprint"];
            var response = context.Response;
            if (context.Request.Url.AbsolutePath != _path)
            {
                response.StatusCode = 404;
            }
            else if (string.IsNullOrEmpty(serviceName) || string.IsNullOrEmpty(fingerprint))
            {
                response.StatusCode = 400;
            }
            else
            {
                var body = Encoding.UTF8.GetBytes(string.Equals(serviceName, _serviceName, StringComparison.OrdinalIgnoreCase) ? "true" : "false");
                response.ContentType = "application/json";
                response.OutputStream.Write(body, 0, body.Length);
            }

            response.Close();
        }

        public void Dispose() => _listener.Close();
    }
}
