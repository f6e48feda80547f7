using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FirmwareApp.Tests
{
    /// <summary>
    /// Runs the program's forms in a test: reaches their private members, pumps their messages,
    /// and answers the modal windows they open, so that no test waits on one.
    /// </summary>
    internal sealed class Ui : IDisposable
    {
        private readonly Thread _watcher;
        private readonly List<string> _messages = new List<string>();
        private volatile bool _stop;

        /// <summary>
        /// Starts a test in a folder of its own (Firmware.xml and the dump's files go there).
        /// </summary>
        public Ui(string folder = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "fwtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            _watcher = new Thread(Watch) { IsBackground = true };
            _watcher.Start();
        }

        public string Folder { get; private set; }

        /// <summary>
        /// The file name that the next open dialog is answered with.
        /// </summary>
        public string OpenFile { get; set; }

        /// <summary>
        /// The texts of the message boxes shown so far, each closed as soon as it appeared.
        /// </summary>
        public string[] Messages
        {
            get { lock (_messages) return _messages.ToArray(); }
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Selects the item with that text in one of the form's combo boxes.
        /// </summary>
        public static void Choose(Form form, string combo, string text)
        {
            var box = Get<ComboBox>(form, combo);
            box.SelectedItem = box.Items.Cast<ComboValue>().Single(it => it.ToString() == text);
        }

        /// <summary>
        /// Processes the form's messages until the condition holds.
        /// </summary>
        public static void Pump(Func<bool> until, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            while (!until())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            _stop = true;
            _watcher.Join();
        }

        private void Watch()
        {
            var answered = new HashSet<Form>();
            while (!_stop)
            {
                Thread.Sleep(50);
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }

                foreach (var form in forms.Where(f => f.IsHandleCreated && f.Visible && !answered.Contains(f)))
                {
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text != null)
                    {
                        answered.Add(form);
                        lock (_messages) _messages.Add((string)text.GetValue(form));
                        form.BeginInvoke(new MethodInvoker(form.Close));
                    }
                    else if (form.GetType().Name == "DialogForm" && OpenFile != null)
                    {
                        answered.Add(form);
                        form.BeginInvoke(new MethodInvoker(() => AnswerFileDialog(form)));
                    }
                }
            }
        }

        /// <summary>
        /// The stand-in device (stubs/device.py) on a pseudo-terminal linked at the port path.
        /// </summary>
        internal sealed class StandIn : IDisposable
        {
            private readonly Process _process;
            private readonly List<string> _lines = new List<string>();

            public StandIn(string port, string options)
            {
                Port = port;
                var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(root.FullName, "stubs", "device.py")))
                {
                    root = root.Parent;
                }

                var script = Path.Combine(root.FullName, "stubs", "device.py");
                _process = Process.Start(new ProcessStartInfo("python3", "-u " + script + " --link " + port + " " + options)
                                             {
                                                 UseShellExecute = false,
                                                 RedirectStandardOutput = true
                                             });
                _process.OutputDataReceived += (s, e) =>
                    {
                        if (e.Data != null)
                        {
                            lock (_lines) _lines.Add(e.Data);
                        }
                    };
                _process.BeginOutputReadLine();
                Pump(() => Lines.Length > 0, 10);
            }

            public string Port { get; private set; }

            /// <summary>
            /// What the stand-in printed: each command it handled.
            /// </summary>
            public string[] Lines
            {
                get { lock (_lines) return _lines.ToArray(); }
            }

            public void Dispose()
            {
                _process.Kill();
                _process.WaitForExit();
                File.Delete(Port);
            }
        }

        private void AnswerFileDialog(Form form)
        {
            form.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = OpenFile;
            ((Button)form.AcceptButton).PerformClick();
        }
    }
}
