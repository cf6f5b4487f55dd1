/*
 * Serves a copy of the stub web files over HTTP on the loopback address, and lets tests reach a
 * form's non-public members. TestWeb copies every file under stubs/web into a fresh temporary
 * folder, picks a free port, and starts an HttpListener there whose background thread answers each
 * request with the matching file or a 404. Dispose closes the listener, which ends that thread.
 * Private reads and writes fields and invokes methods by name through reflection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVDEVAN.Tests
{
    /// <summary>
    /// Serves a copy of stubs/web from a temporary folder on 127.0.0.1, so a test may add pages.
    /// </summary>
    sealed class TestWeb : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Root;
        public readonly string BaseUri;

        public TestWeb()
        {
            Root = TempFolder();
            foreach (string file in Directory.GetFiles(StubWeb, "*", SearchOption.AllDirectories))
            {
                // Strips the stub folder and its separator, so ".../stubs/web/css/a.css" is copied
                // to Root/css/a.css.
                string target = Path.Combine(Root, file.Substring(StubWeb.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Port 0 lets the system pick a free loopback port, which is read and released so the
            // HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUri = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUri);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // After Dispose closes the listener, GetContext throws and the thread returns.
                try { context = listener.GetContext(); } catch (Exception) { return; }
                // The leading slash is trimmed because Path.Combine would otherwise return the
                // rooted path alone; "/docs/a%20b.html" maps to Root/docs/a b.html.
                string file = Path.Combine(Root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                if (File.Exists(file))
                {
                    byte[] body = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                    context.Response.StatusCode = 404;
                // Closing sends the response; the client waits until then.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static string StubWeb
        {
            get { return Path.Combine(RepositoryRoot(), "stubs", "web"); }
        }

        /// <summary>
        /// CallerFilePath supplies this source file's compile-time path, and two parent steps go
        /// from tests/TestWeb.cs to the repository folder.
        /// </summary>
        static string RepositoryRoot([CallerFilePath] string thisFile = "")
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(thisFile));
        }

        public static string TempFolder()
        {
            // The 32-digit GUID gives each caller its own folder under evdevan-tests.
            string dir = Path.Combine(Path.GetTempPath(), "evdevan-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Reaches a form's private members, as a test must.
    /// </summary>
    static class Private
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// Flags cover public and non-public instance members, looked up on the target's runtime
        /// type.
        /// </summary>
        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, Flags).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, Flags).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, Flags).Invoke(target, args);
        }
    }
}
