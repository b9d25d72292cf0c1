// Stand-in for the Reflex hub, the web API that hands out survey data to the integration
// (Acquire.Reflex.ReflexIntegration). It is not the real service: it serves one JSON payload read
// from a file on GET until a POST confirms delivery, then an empty array "[]", and refuses (401)
// any request whose IntegrationKey or Ocp-Apim-Subscription-Key header is not the expected one.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ReflexHubStandIn
{
    /// <summary>
    /// The hub on http://127.0.0.1:port/ (any path; the integration uses its ApiUrl setting as is).
    /// </summary>
    public sealed class Hub : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string payload;
        private readonly string integrationKey;
        private readonly string subscriptionKey;
        private bool served;
        private bool confirmed;

        public Hub(int port, string payload, string integrationKey, string subscriptionKey)
        {
            this.payload = payload;
            this.integrationKey = integrationKey;
            this.subscriptionKey = subscriptionKey;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>
        /// Writes one line per request when set.
        /// </summary>
        public TextWriter Log { get; set; }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "ReflexHub" }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    var body = Answer(context.Request, out var status);
                    response.StatusCode = status;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    response.ContentType = "application/json; charset=utf-8";
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                    Log?.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {status}");
                }
            }
        }

        private string Answer(HttpListenerRequest request, out int status)
        {
            if (request.Headers["IntegrationKey"] != integrationKey
                || request.Headers["Ocp-Apim-Subscription-Key"] != subscriptionKey)
            {
                status = 401;
                return "{\"message\":\"Access denied due to invalid integration or subscription key.\"}";
            }

            status = 200;
            switch (request.HttpMethod)
            {
                case "GET":
                    if (confirmed)
                    {
                        return "[]";
                    }

                    served = true;
                    return payload;
                case "POST":
                    // A confirmation acknowledges the payload handed out; before any GET there is
                    // nothing to acknowledge.
                    confirmed |= served;
                    return string.Empty;
                default:
                    status = 405;
                    return string.Empty;
            }
        }
    }
}
