/*
 * Serves a named pipe on a background thread: each loop pass opens a pipe instance, waits for a
 * client and hands the stream to a new thread, which reads one line and raises the message event.
 * Stop clears the running flag and wakes the blocked wait with a throwaway client. It then waits
 * for the signal the loop sets on exit, so it must follow Start.
 */
using System;
using System.Threading;

namespace VelreLia.Shared.IO.Pipes
{
    public class PipeServer
    {


        public bool IsRunning { get; private set; }
        public string PipeName { get; set; }
        public int MaxInstances { get; set; }

        public event PipeServerMessageReceivedEvent PipeServerMessageReceived;

        private System.Threading.Thread runningThread;
        private EventWaitHandle terminateHandle;

        public PipeServer()
        {
            // AutoReset, so Stop's single WaitOne consumes the one Set made when the loop ends.
            terminateHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        public PipeServer(string pipeName):this()
        {
            PipeName = pipeName;
            this.MaxInstances = 1;
        }
        public PipeServer(string pipeName, int maxInstances ):this()
        {
            PipeName = pipeName;
            MaxInstances = maxInstances;
        }

        private void ServerLoop()
        {
            while (IsRunning)
            {
                ProcessNextClient();
            }

            terminateHandle.Set();
        }


        public void Start()
        {
            this.IsRunning = true;
            runningThread = new Thread(new ThreadStart(this.ServerLoop));
            runningThread.Start();
        }

        public void Stop()
        {
            this.IsRunning = false;
            // A client without a message ends the loop's wait for a connection.
            using (var client = new System.IO.Pipes.NamedPipeClientStream(".", PipeName, System.IO.Pipes.PipeDirection.Out))
            {
                try
                {
                    // A one-second timeout is swallowed, and Stop still goes on to wait for the
                    // loop.
                    client.Connect(1000);
                }
                catch (TimeoutException)
                {
                }
            }
            terminateHandle.WaitOne();
        }

        private void ProcessNextClient()
        {
            System.IO.Pipes.NamedPipeServerStream pipeServer = null;
            try
            {
                // MaxInstances caps the live instances of this name, including those still held by
                // client threads.
                pipeServer = new System.IO.Pipes.NamedPipeServerStream(PipeName, System.IO.Pipes.PipeDirection.InOut, MaxInstances);
                pipeServer.WaitForConnection();
                // The client thread owns the stream and disposes it, which lets the loop return to
                // waiting at once.
                var thread = new Thread(new ParameterizedThreadStart(this.ProcessClientThread));
                thread.Start(pipeServer);
            }
            catch (Exception)
            {
                pipeServer?.Dispose();
            }
        }

        private void ProcessClientThread(Object obj)
        {
            var pipeServer = (System.IO.Pipes.NamedPipeServerStream)obj;
            using (var streamReader = new System.IO.StreamReader(pipeServer))
            {
                if (pipeServer.IsConnected)
                {
                    // Only the first line is read before the stream closes, so a connection yields
                    // at most one message.
                    var message = streamReader.ReadLine();

                    // A client that closes without writing, like Stop's wake-up connection, gives
                    // null and raises nothing; handlers run on this client thread.
                    if (message != null && PipeServerMessageReceived != null)
                    {
                        PipeServerMessageReceived.Invoke(this, new PipeServerMessageReceivedEventArgs(new PipeMessage { Message = message }));
                    }
                }
            }

            pipeServer.Close();
            pipeServer.Dispose();
        }

    }


    public class PipeServerMessageReceivedEventArgs : EventArgs
    {
        private PipeMessage _pipeMessage;
        public PipeMessage PipeMessage
        {
            get { return _pipeMessage; }
        }

        public PipeServerMessageReceivedEventArgs(PipeMessage pipeMessage)
        {
            this._pipeMessage = pipeMessage;
        }

    }
}
