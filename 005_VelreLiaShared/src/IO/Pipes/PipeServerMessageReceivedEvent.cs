/*
 * Declares a handler signature taking a sender and PipeServerMessageReceivedEventArgs.
 */
namespace VelreLia.Shared.IO.Pipes
{
    public delegate void PipeServerMessageReceivedEvent(object sender, PipeServerMessageReceivedEventArgs e);
}
