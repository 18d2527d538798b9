using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using VelreLia.Desktop.Uploader;
using VelreLia.Desktop.Uploader.Managers;
using VelreLia.Shared.Core;
using VelreLia.Shared.Net;
using VelreLia.Shared.Net.ModelAPI;
using VelreLia.StandIn.Server;

namespace VelreLia.Desktop.Uploader.Tests
{
    /// <summary>
    /// One run of the tray program against the server stand-in: a server on a free loopback port, the
    /// registry values the upload manager reads (the previous ones are put back afterwards), a cache
    /// folder of its own and the UploaderForm as Program.Main creates it (never shown).
    /// </summary>
    public sealed class UploaderRun : IDisposable
    {
        private const string Key = "test-key", Secret = "test-secret";
        private readonly Dictionary<string, object> saved = new Dictionary<string, object>();
        // Kept open for the run: Mono then answers every reader in this process from it, whatever
        // other processes write to the registry meanwhile.
        private readonly RegistryKey settings = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(@"Software\VelreLia");

        public readonly StandInServer Server = StandInServer.Start(new ServerOptions { Url = null, ApiKey = Key, ApiSecret = Secret });
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "VelreLiaUploaderTest-" + Guid.NewGuid().ToString("N"));
        public UploaderForm Form;
        public UploadManager Manager;

        public UploaderRun()
        {
            // Under Mono a synchronous WebClient call waits on thread-pool work, so the pool maximum that
            // UploadManager sets (the core count) deadlocks its uploads; a higher minimum makes Mono refuse
            // that maximum, as MONO_THREADS_PER_CPU does for the tray program (README).
            ThreadPool.SetMinThreads(16, 16);
            Program.pipeName = "VelreLiaUploaderTest-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Folder);
            SetSettings(new Dictionary<string, object> { ["ApiUrl"] = Server.ApiUrl, ["ApiKey"] = Key, ["ApiSecret"] = Secret, ["UploadManagerCacheLocation"] = Folder });
        }

        public string Inbox => Path.Combine(Folder, "Inbox");
        public string Processing => Path.Combine(Folder, "Proccessing");

        /// <summary>
        /// Creates the form on a UI thread of its own that runs it as Program.Main does.
        /// </summary>
        public void Start()
        {
            Exception error = null;
            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                try
                {
                    Form = new UploaderForm();
                    Manager = (UploadManager)typeof(UploaderForm).GetField("manager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
                }
                catch (Exception e)
                {
                    error = e;
                }
                ready.Set();
                if (error == null)
                    Application.Run(Form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.Wait();
            if (error != null)
                throw error;
        }

        /// <summary>
        /// A source file of random bytes.
        /// </summary>
        public string Source(int size)
        {
            var path = Path.Combine(Folder, Guid.NewGuid() + ".bin");
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Registers the file with the server (AttachmentsSendOp) and returns the registered file with
        /// its location, as the job for the Inbox.
        /// </summary>
        public AttachmentsSendOpRequestFile Register(string path)
        {
            var request = new AttachmentsSendOpRequest { RecipientSlots = 1, Subject = "test" };
            long size = File.Exists(path) ? new FileInfo(path).Length : 1;
            request.Files.Add(new AttachmentsSendOpRequestFile { FileName = ConvertString.Instance.EncodeTo64UTF8(Path.GetFileName(path)), Filetag = "t", FileSize = size, ContentType = "application/octet-stream", NumberOfParts = Helpers.DebugHelper.CalcNumberOfChunks(size) });
            var file = new WebApiClient(Server.ApiUrl, Key, Secret).AttachmentsSendOp(request).Result.Files.Single();
            file.FileLocation = path;
            return file;
        }

        public void Queue(AttachmentsSendOpRequestFile job)
        {
            File.WriteAllText(Path.Combine(Inbox, $"{job.Id}.json"), JsonConvert.SerializeObject(job));
        }

        /// <summary>
        /// What the add-in does after queueing: "0x01" on the upload manager's pipe.
        /// </summary>
        public void Signal()
        {
            using (var pipe = new NamedPipeClientStream(".", Program.pipeName, PipeDirection.Out))
            {
                pipe.Connect(10000);
                var writer = new StreamWriter(pipe);
                writer.WriteLine("0x01");
                writer.Flush();
            }
        }

        /// <summary>
        /// Runs on the form's thread, as the user's clicks and a look at the rows do (through the row
        /// panel: the hidden form has no handle of its own under Mono).
        /// </summary>
        public T OnUi<T>(Func<T> action) => (T)Form.Controls["fileUploadPanel"].Invoke(action);
        public void OnUi(Action action) => Form.Controls["fileUploadPanel"].Invoke(action);

        public string Status(Guid id) => OnUi(() => Row(id)?.Controls["fileStatusLabel"].Text);

        /// <summary>
        /// The file's row in the form's panel (call it on the form's thread).
        /// </summary>
        public Control Row(Guid id) => Form.Controls.Find(id.ToString(), true).SingleOrDefault();

        public static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("condition not met in time");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            if (Form != null)
                OnUi(() => { Form.Dispose(); Application.ExitThread(); });
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
            Server.Dispose();
            SetSettings(saved.ToDictionary(p => p.Key, p => p.Value));
            settings.Dispose();
        }

        private void SetSettings(Dictionary<string, object> values)
        {
            foreach (var value in values)
            {
                if (!saved.ContainsKey(value.Key))
                    saved[value.Key] = settings.GetValue(value.Key);
                if (value.Value == null)
                    settings.DeleteValue(value.Key, false);
                else
                    settings.SetValue(value.Key, value.Value);
            }
            settings.Flush();
        }
    }
}
