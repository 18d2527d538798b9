// Stand-in of the local key uploader service (no part of this code): it takes the pending keys that the
// add-in's PendingKeyStub sends on PendingKey.PendingKeyPipeName and keeps them, readable, in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using VelreLia.Shared.IO.Pipes;
using VelreLia.Shared.Net.ModelAPI;

namespace VelreLia.StandIn.KeyUploader
{
    /// <summary>
    /// Listens on PendingKey.PendingKeyPipeName with 005's PipeServer; each message is a JSON list of
    /// PendingKey, added to the list kept in the keys file (indented JSON, the keys in Base64).
    /// </summary>
    public class KeyUploaderService : IDisposable
    {
        private readonly PipeServer _server = new PipeServer(PendingKey.PendingKeyPipeName);

        public string KeysFile { get; }

        private KeyUploaderService(string keysFile)
        {
            KeysFile = keysFile;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(keysFile)));
            _server.PipeServerMessageReceived += OnMessage;
            _server.Start();
        }

        public static KeyUploaderService Start(string keysFile) => new KeyUploaderService(keysFile);

        private void OnMessage(object sender, PipeServerMessageReceivedEventArgs e)
        {
            try
            {
                var keys = JsonConvert.DeserializeObject<List<PendingKey>>(e.PipeMessage.Message);
                lock (_server)
                {
                    var kept = File.Exists(KeysFile) ? JsonConvert.DeserializeObject<List<PendingKey>>(File.ReadAllText(KeysFile)) : new List<PendingKey>();
                    kept.AddRange(keys);
                    File.WriteAllText(KeysFile, JsonConvert.SerializeObject(kept, Formatting.Indented));
                }
                foreach (var key in keys)
                    Console.WriteLine($"pending key for {key.Recipient}, download slot {key.SlotKey?.DownloadSlotId}");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("message not taken: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the pipe server.
        /// </summary>
        public void Dispose()
        {
            _server.Stop();
        }
    }

    static class Program
    {
        /// <summary>
        /// KeyUploader.exe [--file PATH] (default: PendingKeys.json in LocalApplicationData\VelreLia)
        /// </summary>
        static void Main(string[] args)
        {
            var file = args.Length == 2 && args[0] == "--file" ? args[1]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelreLia", "PendingKeys.json");
            using (var service = KeyUploaderService.Start(file))
            {
                Console.WriteLine($"key uploader stand-in on pipe {PendingKey.PendingKeyPipeName}, keys kept in {service.KeysFile}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
