/*
 * Checks the engine's UnityWebRequest against a local HttpListener on loopback: a POST sent from a
 * coroutine succeeds and delivers its body and Content-Type, a GET gets a 404 protocol error, and
 * a request to a port with no listener ends in a connection error. A background task answers two
 * requests and writes the last body and content type into locals that the assertions read. The
 * POST assertions therefore have to run before the GET is sent.
 */
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests.EngineUI
{
    public class WebRequestTests
    {
        /// <summary>
        /// Empty behaviour that exists only to host the coroutine that sends the POST.
        /// </summary>
        private class Runner : MonoBehaviour { }

        /// <summary>
        /// Polls isDone at most 500 times 10 ms, about five seconds, without advancing engine
        /// frames. It returns silently on timeout, so the next assertion is what fails.
        /// </summary>
        private static void Wait(UnityWebRequest r)
        {
            for (int i = 0; i < 500 && !r.isDone; i++) Thread.Sleep(10);
        }

        [Fact]
        public void PostReachesServerAndConnectionErrorIsReported()
        {
            int port = Online.FreePort();
            string url = $"http://127.0.0.1:{port}/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            string received = null, contentType = null;
            _ = Task.Run(async () =>
            {
                // Two passes, one for the POST and one for the GET; the refused request goes to
                // another port and never reaches this listener.
                for (int i = 0; i < 2; i++)
                {
                    var ctx = await listener.GetContextAsync();
                    using (var sr = new System.IO.StreamReader(ctx.Request.InputStream)) received = sr.ReadToEnd();
                    contentType = ctx.Request.ContentType;
                    // Only POST gets 200, which is why the GET below sees 404.
                    ctx.Response.StatusCode = ctx.Request.HttpMethod == "POST" ? 200 : 404;
                    byte[] body = Encoding.UTF8.GetBytes("ok");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });

            // Sent from a coroutine, as the game does: the code after the yield runs once the request is done.
            Engine.Reset();
            var post = new UnityWebRequest(url, "POST");
            post.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes("2:40"));
            post.downloadHandler = new DownloadHandlerBuffer();
            post.SetRequestHeader("Content-Type", "text/plain;charset=UTF-8");
            UnityWebRequest.Result? seen = null;
            IEnumerator Send() { yield return post.SendWebRequest(); seen = post.result; }
            new GameObject("Runner").AddComponent<Runner>().StartCoroutine(Send());
            // Each pass sleeps 10 ms and advances one 0.01 s frame so the coroutine can resume
            // after its yield; after 500 passes seen stays null and the assertion fails.
            for (int i = 0; i < 500 && seen == null; i++) { Thread.Sleep(10); Engine.Frame(0.01f); }
            Assert.Equal(UnityWebRequest.Result.Success, seen);
            Assert.Equal("ok", post.downloadHandler.text);
            Assert.Equal("2:40", received);
            Assert.StartsWith("text/plain", contentType);

            var get = UnityWebRequest.Get(url);
            get.SendWebRequest();
            Wait(get);
            Assert.Equal(UnityWebRequest.Result.ProtocolError, get.result);
            Assert.Equal(404, get.responseCode);
            listener.Stop();

            // A freshly chosen port this test does not listen on, so the connection is refused;
            // the 5 s timeout bounds the request to about Wait's own limit.
            var refused = UnityWebRequest.Get($"http://127.0.0.1:{Online.FreePort()}/");
            refused.timeout = 5;
            refused.SendWebRequest();
            Wait(refused);
            Assert.Equal(UnityWebRequest.Result.ConnectionError, refused.result);
            Assert.False(string.IsNullOrEmpty(refused.error));
        }
    }
}
