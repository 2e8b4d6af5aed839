/*
 * SignedServer runs an HttpListener on a free loopback port and points SC's URLs, keys and
 * PlayerPrefs at it, then initialises Query with a fixed login. Its Serve loop records each
 * request's headers and body and answers with Reply(method). Each answer carries a TIME header and
 * a SIGN header, which is md5 over user, auth, method, reply, time and Skey unless Sign overrides
 * it. A test sets Reply, Sign or calls Stop, starts a service call, and then uses Run to pump
 * frames until a callback fires. Dispose stops the listener, destroys Query and restores every
 * saved setting and the prefs path.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The game's server on 127.0.0.1 for the services' tests: it answers r.ashx and signs each reply with the
    // game's rule. Query is set up as the game does it: the settings (SC), then Init with the login.
    internal sealed class SignedServer : IDisposable
    {
        public const string Skey = "skey-test", Secret = "secret-test", Login = "tester";
        readonly HttpListener listener = new HttpListener();
        readonly string prefsFile = Path.GetTempFileName(), oldPrefs = PlayerPrefs.Path;
        /// <summary>
        /// These are saved in this order because Dispose restores them by index.
        /// </summary>
        readonly string[] oldSettings = { SC.Skey, SC.Secret, SC.DevURL, SC.ProdURL };
        readonly double oldTimeDiff = Query.TimeDiff;
        /// <summary>
        /// By default every method gets a success reply with an empty object.
        /// </summary>
        public Func<string, string> Reply = method => "{\"r\":true,\"o\":\"{}\"}";
        public string Sign;  // sent instead of the right SIGN
        /// <summary>
        /// Both hold only the last request; Serve writes them on its own thread and tests read them
        /// after Run returns.
        /// </summary>
        public NameValueCollection Headers;
        public string Body;

        public SignedServer()
        {
            // Port 0 lets the system choose a free port, which is released again before
            // HttpListener binds it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
            l.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            // Serve is not awaited; it runs on the thread pool until the listener closes.
            Task.Run(Serve);

            PlayerPrefs.Path = prefsFile;
            SC.Skey = Skey;
            SC.Secret = Secret;
            SC.DevURL = SC.ProdURL = url;
            // A Query left in the scene is destroyed so that Init runs with the settings made
            // above.
            Query old = UnityEngine.Object.FindObjectOfType<Query>();
            if (old != null)
                UnityEngine.Object.DestroyImmediate(old.gameObject);
            Query.instance.ClientLoaded = true;
            Query.instance.Init(Login);
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext c;
                try
                {
                    // Once the listener is closed, GetContextAsync throws, and that exception is
                    // the only way out of the loop.
                    c = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Body = new StreamReader(c.Request.InputStream).ReadToEnd();
                Headers = c.Request.Headers;
                string method = Headers["Method"], reply = Reply(method), time = "1766000000000";
                c.Response.Headers["TIME"] = time;
                // The concatenation order must match the client's check; any other value set in
                // Sign makes the check fail.
                c.Response.Headers["SIGN"] = Sign ?? Crypt.md5hash(Headers["User"] + Headers["Auth"] + method + reply + time + Skey);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(reply);
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
        }

        // Frames until done() or 5 seconds, as the player runs them while a reply comes.
        public void Run(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Each pass sleeps 2 ms so the listener thread can answer, then steps the game loop by
            // 0.001 s; the 5-second cap keeps a lost reply from hanging the test.
            while (!done() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(2);
                PlayerLoop.Step(0.001f);
            }
        }

        // The server goes away: requests meet a closed port.
        public void Stop()
        {
            // Closing the listener leaves the port unbound, which is how the "down" case produces
            // a network error.
            listener.Close();
        }

        public void Dispose()
        {
            Stop();
            UnityEngine.Object.DestroyImmediate(Query.instance.gameObject);
            Query.TimeDiff = oldTimeDiff;
            SC.Skey = oldSettings[0];
            SC.Secret = oldSettings[1];
            SC.DevURL = oldSettings[2];
            SC.ProdURL = oldSettings[3];
            PlayerPrefs.Path = oldPrefs;
            File.Delete(prefsFile);
        }
    }

    public class ServiceTests
    {
        // The lobby's mail check (MailService.GetMail) goes out signed by the game's rule and its signed reply
        // fills the mailbox.
        [Fact]
        public void MailCheckIsSignedAndItsReplyFillsTheMailbox()
        {
            using (SignedServer server = new SignedServer())
            {
                // Single quotes become double quotes, so "o" is a JSON string that itself holds
                // the mail JSON with escaped quotes.
                server.Reply = m => ("{'r':true,'o':'{\\'mcc\\':[],\\'mcm\\':[],\\'mm\\':[{\\'i\\':7,\\'u\\':1,\\'t\\':0,\\'b\\':1,\\'e\\':0," +
                    "\\'m\\':\\'hello\\',\\'p\\':\\'News\\',\\'d\\':0,\\'s\\':0,\\'x\\':false}]}'}").Replace("'", "\"");
                RequestResult got = null;
                string failed = null;
                // The second argument is the success callback and the fourth is the failure
                // callback.
                MailService.Instance.GetMail(null, r => got = r, null, f => failed = f);
                server.Run(() => got != null || failed != null);

                Assert.Null(failed);
                Assert.Equal("GetMail", server.Headers["Method"]);
                Assert.Equal(SignedServer.Login, server.Headers["User"]);
                // Auth is expected to be md5 of login plus Secret, and Sign covers the request
                // body and the client's own Time header.
                Assert.Equal(Crypt.md5hash(SignedServer.Login + SignedServer.Secret), server.Headers["Auth"]);
                Assert.Equal(Crypt.md5hash(SignedServer.Login + server.Headers["Auth"] + "GetMail" + server.Body +
                    server.Headers["Time"] + SignedServer.Skey), server.Headers["Sign"]);
                MailboxItem mail = Assert.Single(Query.instance.mailboxItems);
                Assert.Equal(7, mail.id);
                Assert.Equal("hello", mail.message);
                Assert.Equal("News", mail.subject);
            }
        }

        // Query's error paths (UserService.NewDayStart as Query.Update sends it): a reply with a wrong SIGN, the
        // server's error reply, a server that is down and no network reach onFail with their text, never success.
        [Theory]
        [InlineData("sign", "ERR")]
        [InlineData("error", "NOMONEY")]
        [InlineData("down", "ERRNET")]
        [InlineData("offline", "INTERNET_CONNECTION_PROBLEMS")]
        public void FailedRequestReachesOnFail(string fault, string expected)
        {
            using (SignedServer server = new SignedServer())
            {
                if (fault == "error")
                    server.Reply = m => "{\"r\":false,\"e\":105,\"d\":\"NOMONEY\"}";
                // A fixed value that differs from the computed hash triggers the client's
                // signature failure.
                server.Sign = fault == "sign" ? "0" : null;
                if (fault == "down")
                    server.Stop();
                // Reachability is saved here and put back in finally so later tests see the real
                // value even if the call throws.
                NetworkReachability reach = Application.internetReachability;
                if (fault == "offline")
                    Application.internetReachability = NetworkReachability.NotReachable;
                bool done = false;
                string failed = null;
                try
                {
                    UserService.Instance.NewDayStart(() => done = true, null, null, f => failed = f);
                    server.Run(() => done || failed != null);
                }
                finally
                {
                    Application.internetReachability = reach;
                }
                // Each fault must reach only the fail callback, with its own text.
                Assert.False(done);
                Assert.Equal(expected, failed);
            }
        }
    }
}
