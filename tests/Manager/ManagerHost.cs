using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Pelvotra.M1.Tests
{
    /// <summary>
    /// Runs the service manager's window in this process as its Program does: from a copy of
    /// its build folder laid out as the message server's folder (service config, LF, logs), on its
    /// own UI thread, under the X display of DISPLAY or an Xvfb started here. Dialogs the window
    /// opens (message boxes, the archive viewer) are recorded and closed.
    /// </summary>
    public sealed class ManagerHost : IDisposable
    {
        public const int LogPort = 7070;
        public static readonly string Folder;
        public static readonly string ServiceExe;
        private static readonly Assembly Manager;
        private static Process xvfb;

        public readonly Form Form;
        /// <summary>Caption or text of each dialog the window opened, in order.</summary>
        public readonly BlockingCollection<string> Dialogs = new BlockingCollection<string>();
        private readonly Thread uiThread;

        static ManagerHost()
        {
            EnsureDisplay();
            string build = Path.Combine(Programs.Root, "Pelvotra.M1.Gateway.Manager", "bin", "Debug");
            Folder = Path.Combine(Path.GetTempPath(), "m1mgr-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(build))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
            ServiceExe = Path.Combine(Folder, "Pelvotra.M1.Gateway.Service.exe");
            File.WriteAllText(ServiceExe, "");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = Path.Combine(Folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            Manager = Assembly.LoadFrom(Path.Combine(Folder, "Pelvotra.M1.Gateway.Manager.exe"));
        }

        /// <summary>Starts the window and returns once its load handler has finished.</summary>
        public ManagerHost()
        {
            Form form = null;
            Exception failure = null;
            var shown = new ManualResetEventSlim();
            uiThread = new Thread(() =>
            {
                var watcher = new System.Windows.Forms.Timer { Interval = 100 };
                watcher.Tick += (sender, e) => CloseDialogs(form);
                watcher.Start();
                try
                {
                    form = (Form)Activator.CreateInstance(Manager.GetType("Pelvotra.M1.Gateway.Manager.TMServiceManager"));
                    form.Shown += (sender, e) => shown.Set();
                    Application.Run(form);
                }
                catch (Exception e)
                {
                    failure = e;
                    shown.Set();
                }
                watcher.Dispose();
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            if (!shown.Wait(60000))
            {
                throw new TimeoutException("The manager window did not finish loading.");
            }
            Form = form;
            if (failure != null)
            {
                Dispose();
                throw new InvalidOperationException("The manager window failed to start; it showed: " + string.Join(" / ", Dialogs), failure);
            }
        }

        private void CloseDialogs(Form main)
        {
            foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
            {
                // only this window's own dialogs: other windows run on other threads
                if (open == main || open.InvokeRequired || open.GetType().Name == "TMWaitDialog" || open.GetType().Name == "TMServiceManager" || !open.Visible)
                {
                    continue;
                }
                FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                var items = Controls(open).OfType<ListView>().SelectMany(lv => lv.Items.Cast<ListViewItem>()).Select(i => i.Text);
                Dialogs.Add(text != null ? (string)text.GetValue(open) : open.Text + ": " + string.Join(", ", items));
                open.Close();
            }
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>The next dialog the window showed, within 20 seconds.</summary>
        public string NextDialog()
        {
            string dialog;
            if (!Dialogs.TryTake(out dialog, 20000))
            {
                throw new TimeoutException("The manager showed no dialog.");
            }
            return dialog;
        }

        /// <summary>Runs f on the window's thread.</summary>
        public T Ui<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        /// <summary>A control or other field of the window.</summary>
        public T Field<T>(string name)
        {
            return (T)Form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>Calls one of the window's handlers or methods on its thread, without waiting
        /// for it (a handler may hold a modal dialog).</summary>
        public IAsyncResult Begin(string method, params object[] args)
        {
            MethodInfo m = Form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            return Form.BeginInvoke(new Func<object>(() => m.Invoke(Form, args)));
        }

        /// <summary>Calls a handler with the sender and event arguments a click gives.</summary>
        public IAsyncResult Click(string handler)
        {
            return Begin(handler, null, EventArgs.Empty);
        }

        /// <summary>Waits until condition (run on the window's thread) holds, at most 20 seconds.</summary>
        public bool WaitFor(Func<bool> condition)
        {
            for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 20000; Thread.Sleep(100))
            {
                try
                {
                    if (Ui(condition))
                    {
                        return true;
                    }
                }
                catch (InvalidOperationException)
                {
                    // the window is gone
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Closes the window. Its log listener is closed too, as the ending process would do, so
        /// that the next window can listen on the same port.
        /// </summary>
        public void Dispose()
        {
            if (!Form.IsDisposed && uiThread.IsAlive)
            {
                Form.Invoke(new MethodInvoker(Form.Close));
            }
            uiThread.Join(10000);
            // A read that fails after the window closed has the window accept again on its
            // listener field: it gets an idle socket, and the port is given up.
            Socket listener = Field<Socket>("scLogLocalListener");
            if (listener != null)
            {
                var idle = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                idle.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0));
                idle.Listen(1);
                Form.GetType().GetField("scLogLocalListener", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, idle);
                listener.Close();
            }
            // The connections it accepted are left to the collector, which closes their sockets.
            for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 10000; Thread.Sleep(200))
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                try
                {
                    using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    {
                        probe.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, LogPort));
                    }
                    return;
                }
                catch (SocketException)
                {
                }
            }
            Console.Error.WriteLine("ManagerHost: port " + LogPort + " still in use");
        }

        /// <summary>A string of the Commons resources the window shows.</summary>
        public static string Text(string name)
        {
            var commons = Assembly.LoadFrom(Path.Combine(Folder, "Pelvotra.M1.Commons.dll"));
            return new System.Resources.ResourceManager("Pelvotra.M1.Commons.Strings", commons).GetString(name);
        }

        private static void EnsureDisplay()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                return;
            }
            for (int display = 91; display < 120; display++)
            {
                if (File.Exists("/tmp/.X11-unix/X" + display) || File.Exists("/tmp/.X" + display + "-lock"))
                {
                    continue;
                }
                // -terminate: the server ends by itself when this process, its one client, ends
                // (ending it from here would end this process with it).
                xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + display + " -screen 0 1280x1024x24 -nolisten tcp -terminate")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });
                xvfb.OutputDataReceived += (sender, e) => { };
                xvfb.ErrorDataReceived += (sender, e) => { };
                xvfb.BeginOutputReadLine();
                xvfb.BeginErrorReadLine();
                for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                {
                    Thread.Sleep(100);
                }
                Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
                return;
            }
        }
    }
}
