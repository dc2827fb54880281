// Stand-in for BestHTTP's HTTPRequest and HTTPResponse (BestHTTP is not part of this build): a GET over HttpClient.
// The callback runs on a worker thread, not on Unity's main thread as in BestHTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP {
    public enum HTTPRequestStates {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest {
        private readonly OnRequestFinishedDelegate _callback;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) {
            Uri = uri;
            _callback = callback;
            State = HTTPRequestStates.Initial;
            StreamFragmentSize = 4 * 1024;
        }

        public Uri Uri { get; private set; }
        public HTTPRequestStates State { get; private set; }
        public Exception Exception { get; private set; }

        // With streaming the callback runs once per fragment (State Processing), then once more when Finished.
        public bool UseStreaming { get; set; }
        public int StreamFragmentSize { get; set; }

        public void SetHeader(string name, string value) {
            _headers[name] = value;
        }

        public HTTPRequest Send() {
            State = HTTPRequestStates.Queued;
            Task.Run(Run);
            return this;
        }

        private async Task Run() {
            // Timeouts come only from HTTPManager in this stub, while BestHTTP's HTTPRequest also
            // has its own ConnectTimeout and Timeout that default to the HTTPManager values.
            var handler = new SocketsHttpHandler {
                ConnectTimeout = HTTPManager.ConnectTimeout,
                MaxConnectionsPerServer = Math.Max(1, (int)HTTPManager.MaxConnectionPerServer),
            };
            if (HTTPManager.Proxy != null) {
                handler.Proxy = new WebProxy(HTTPManager.Proxy.Address);
                handler.UseProxy = true;
            }
            HTTPResponse response = null;
            // A new HttpClient and handler for each request means no connection is reused between
            // requests, unlike BestHTTP, whose HTTPManager keeps connections to a server for later
            // requests.
            using (var client = new HttpClient(handler))
            using (var timeout = new CancellationTokenSource(HTTPManager.RequestTimeout)) {
                try {
                    var message = new HttpRequestMessage(HttpMethod.Get, Uri);
                    foreach (var header in _headers) {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    message.Headers.ConnectionClose = !HTTPManager.KeepAliveDefaultValue;

                    State = HTTPRequestStates.Processing;
                    using (var reply = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, timeout.Token)) {
                        response = new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase);
                        using (var body = await reply.Content.ReadAsStreamAsync(timeout.Token)) {
                            if (UseStreaming) {
                                await ReadFragments(body, response, timeout.Token);
                            }
                            else {
                                var all = new MemoryStream();
                                await body.CopyToAsync(all, timeout.Token);
                                response.Data = all.ToArray();
                            }
                        }
                    }
                    State = HTTPRequestStates.Finished;
                }
                catch (OperationCanceledException e) when (timeout.IsCancellationRequested) {
                    Exception = e;
                    State = HTTPRequestStates.TimedOut;
                }
                catch (OperationCanceledException e) {
                    // SocketsHttpHandler cancels the connect on its ConnectTimeout.
                    Exception = e;
                    State = HTTPRequestStates.ConnectionTimedOut;
                }
                catch (Exception e) {
                    Exception = e;
                    State = HTTPRequestStates.Error;
                }
            }
            try {
                _callback(this, State == HTTPRequestStates.Finished ? response : null);
            }
            catch (Exception e) {
                Console.Error.WriteLine("HTTPRequest: the callback failed: " + e);
            }
        }

        private async Task ReadFragments(Stream body, HTTPResponse response, CancellationToken token) {
            var buffer = new byte[Math.Max(1, StreamFragmentSize)];
            while (true) {
                int filled = 0;
                int read;
                while (filled < buffer.Length && (read = await body.ReadAsync(buffer, filled, buffer.Length - filled, token)) > 0) {
                    filled += read;
                }
                if (filled == 0) {
                    return;
                }
                var fragment = new byte[filled];
                Array.Copy(buffer, fragment, filled);
                response.AddFragment(fragment);
                _callback(this, response);
            }
        }
    }

    public class HTTPResponse {
        private List<byte[]> _fragments;

        internal HTTPResponse(int statusCode, string message) {
            StatusCode = statusCode;
            Message = message;
        }

        public int StatusCode { get; private set; }
        public string Message { get; private set; }

        public bool IsSuccess {
            get { return StatusCode >= 200 && StatusCode < 300; }
        }

        // The whole body when the request did not stream.
        public byte[] Data { get; internal set; }

        internal void AddFragment(byte[] fragment) {
            if (_fragments == null) {
                _fragments = new List<byte[]>();
            }
            _fragments.Add(fragment);
        }

        // The fragments received since the last call, or null when there are none.
        public List<byte[]> GetStreamedFragments() {
            var fragments = _fragments;
            _fragments = null;
            return fragments;
        }
    }
}
