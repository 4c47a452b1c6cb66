// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): a real HTTP GET on a worker thread,
// yielded as an AsyncOperation, with the members that the project calls.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private readonly string url;

        /// <summary>Seconds; 0 waits as long as the connection does.</summary>
        public int timeout;
        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        /// <summary>
        /// Unity's SendWebRequest returns a UnityWebRequestAsyncOperation; this stub gives a plain
        /// AsyncOperation, marked done from a worker thread.
        /// </summary>
        public AsyncOperation SendWebRequest()
        {
            AsyncOperation operation = new AsyncOperation();
            new Thread(() =>
            {
                Fetch();
                operation.isDone = true;
            }) { IsBackground = true }.Start();
            return operation;
        }

        private void Fetch()
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                if (timeout > 0)
                    request.Timeout = timeout * 1000;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    downloadHandler.text = reader.ReadToEnd();
                result = Result.Success;
            }
            catch (Exception e)
            {
                HttpWebResponse response = (e as WebException)?.Response as HttpWebResponse;
                result = response != null ? Result.ProtocolError : Result.ConnectionError;
                error = response != null ? "HTTP/1.1 " + (int)response.StatusCode + " " + response.StatusDescription : e.Message;
            }
        }

        /// <summary>
        /// Empty in this stub, whereas Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
