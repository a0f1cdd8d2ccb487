using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaltaTia.Tests
{
    /// <summary>
    /// The install folder is the test assembly's folder, as the form takes its own folder. Each
    /// test starts and ends with it cleared of what the launcher writes.
    /// </summary>
    public abstract class InstallTest : IDisposable
    {
        protected static readonly string Root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        protected static readonly string Bin = Path.Combine(Root, "stand-ins");
        protected const string GameExe = "Quavolio Returns.exe";

        static InstallTest()
        {
            // Recording stand-ins for the programs the launcher starts, found on PATH.
            Directory.CreateDirectory(Bin);
            foreach (var name in new[] { "explorer.exe", "cmd.exe" }) StandIn(Path.Combine(Bin, name), Path.Combine(Bin, name + ".log"));
            Environment.SetEnvironmentVariable("PATH", Bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        protected InstallTest() { Clean(); }
        public void Dispose() { Clean(); }

        static void Clean()
        {
            foreach (var dir in new[] { ".quavolio-update", "data" }) if (Directory.Exists(Path.Combine(Root, dir))) Directory.Delete(Path.Combine(Root, dir), true);
            foreach (var file in new[] { ".quavolio-version", "launcher.config.json", GameExe, "game.log" }) File.Delete(Path.Combine(Root, file));
            foreach (var log in Directory.GetFiles(Bin, "*.log")) File.Delete(log);
        }

        /// <summary>
        /// A shell script that appends its working folder and arguments to a log.
        /// </summary>
        protected static void StandIn(string path, string log)
        {
            File.WriteAllText(path, "#!/bin/sh\necho \"$(pwd)|$*\" >> '" + log + "'\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        /// <summary>
        /// The arguments of each run a stand-in logged, once the expected number of runs is there.
        /// </summary>
        protected static string[] Runs(string log, int expected = 1)
        {
            for (int i = 0; i < 200 && (!File.Exists(log) || File.ReadAllLines(log).Length < expected); i++) Thread.Sleep(25);
            Thread.Sleep(100);
            return File.Exists(log) ? File.ReadAllLines(log).Select(l => l.Substring(l.IndexOf('|') + 1)).ToArray() : new string[0];
        }

        protected static void WriteConfig(object config)
        {
            File.WriteAllText(Path.Combine(Root, "launcher.config.json"), new JavaScriptSerializer().Serialize(config));
        }

        /// <summary>
        /// The form as Program builds it, without the automatic check, configured for a server on
        /// this machine.
        /// </summary>
        protected static QuavolioForm NewForm(FileServer server = null)
        {
            string url = server == null ? "http://127.0.0.1:1/" : server.Url("");
            WriteConfig(new { manifestUrl = url + "manifest.json", signatureUrl = url + "manifest.sig", websiteUrl = url, supportUrl = url + "?subtopic=faq", allowHttpLocalhost = true });
            var form = new QuavolioForm(false);
            GC.KeepAlive(form.Handle);
            return form;
        }

        /// <summary>
        /// Calls a private member of the form and, for a task, pumps the form's messages until it
        /// ends, as the program's message loop would. Exceptions come out unwrapped.
        /// </summary>
        protected static object Call(object target, string name, params object[] args)
        {
            var method = (target as Type ?? target.GetType()).GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                object result;
                try { result = method.Invoke(method.IsStatic ? null : target, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
                var task = result as Task;
                if (task == null) return result;
                Pump(() => task.IsCompleted);
                if (task.IsFaulted) ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
                return task.GetType().GetProperty("Result").GetValue(task);
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        protected static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        protected static Control Find(Control parent, string text)
        {
            foreach (Control child in parent.Controls)
            {
                if (child.Text == text) return child;
                var found = Find(child, text);
                if (found != null) return found;
            }
            return null;
        }

        protected static void Pump(Func<bool> done)
        {
            while (!done()) { Application.DoEvents(); Thread.Sleep(5); }
            Application.DoEvents();
        }

        protected static void Click(Control control) { Call(control, "OnClick", EventArgs.Empty); }

        /// <summary>
        /// Waits for a message box, from any thread, and closes it; returns its caption.
        /// </summary>
        protected static string CloseMessageBox()
        {
            for (int i = 0; i < 400; i++, Thread.Sleep(25))
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text.StartsWith("RaltaTia"));
                if (box == null || !box.IsHandleCreated) continue;
                box.BeginInvoke(new Action(box.Close));
                return box.Text;
            }
            return null;
        }

        protected static void Tick(System.Windows.Forms.Timer timer)
        {
            typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(timer, new object[] { EventArgs.Empty });
        }

        protected static byte[] Bytes(string text) { return Encoding.UTF8.GetBytes(text); }

        protected static string Sha(byte[] data)
        {
            using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        protected static object Entry(string path, byte[] data, bool critical = false)
        {
            return new { path, size = data.Length, sha256 = Sha(data), critical };
        }

        /// <summary>
        /// The manifest as FetchManifestAsync would deserialize it from JSON.
        /// </summary>
        protected static UpdateManifest Manifest(object manifest)
        {
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            return serializer.Deserialize<UpdateManifest>(serializer.Serialize(manifest));
        }

        protected static byte[] Zip(params Tuple<string, byte[]>[] entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                    foreach (var e in entries)
                        using (var s = archive.CreateEntry(e.Item1).Open()) s.Write(e.Item2, 0, e.Item2.Length);
                return stream.ToArray();
            }
        }

        protected static string Local(string relative) { return Path.Combine(Root, relative); }

        protected static void Install(string relative, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Local(relative)));
            File.WriteAllText(Local(relative), text);
        }
    }

    /// <summary>
    /// Serves byte arrays over HTTP on 127.0.0.1 and counts the requests for each path; a path
    /// without content answers 500.
    /// </summary>
    public sealed class FileServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        public readonly ConcurrentDictionary<string, int> Hits = new ConcurrentDictionary<string, int>();
        readonly int _port;

        public FileServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
            _listener.Prefixes.Add(Url("")); _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        public string Url(string path) { return "http://127.0.0.1:" + _port + "/" + path; }
        public int Count(string path) { int n; return Hits.TryGetValue(path, out n) ? n : 0; }

        void Serve(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
            Hits.AddOrUpdate(path, 1, (k, n) => n + 1);
            byte[] data;
            if (Files.TryGetValue(path, out data)) { context.Response.ContentLength64 = data.Length; context.Response.OutputStream.Write(data, 0, data.Length); }
            else context.Response.StatusCode = 500;
            context.Response.Close();
        }

        public void Dispose() { _listener.Close(); }
    }
}
