/*
 * Sends a batch of PendingKey objects as one JSON message over an outbound named pipe named
 * PendingKey.PendingKeyPipeName. The pipe is on ServerName, or on the local machine when
 * ServerName is empty. True means the message was written. A connect timeout returns false
 * quietly, and any other error is shown in a message box and returns false.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using MessageBox = System.Windows.Forms.MessageBox;
using VelreLia.Shared.Net.ModelAPI;
using Newtonsoft.Json;

namespace VelreLia.AddIn.Express.Model
{
    public class PendingKeyStub
    {
        /// <summary>
        /// Connect timeout in milliseconds.
        /// </summary>
        public int MaxWaitTime = 5000;


        public string ServerName { get; set; }

        public bool AddPendingKey(System.Collections.Generic.IEnumerable<PendingKey> keys)
        {
            try
            {
                using (var client = new NamedPipeClientStream(string.IsNullOrEmpty(ServerName) ? "." : ServerName,
                           PendingKey.PendingKeyPipeName,
                           PipeDirection.Out, PipeOptions.None,
                           TokenImpersonationLevel.Delegation))
                {
                    client.Connect(MaxWaitTime);
                    var message = JsonConvert.SerializeObject(keys);
                    // Disposing the writer flushes the JSON into the pipe before true is returned.
                    using (var streamWriter = new StreamWriter(client))
                    {
                        streamWriter.Write(message);
                    }
                    return true;
                }
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), AddinResource.ExceptionConnectingToKeyUploader);

                return false;
            }
        }
    }
}
