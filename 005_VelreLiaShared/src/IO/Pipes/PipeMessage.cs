/*
 * Holds the text of the single line a pipe client sent.
 */
namespace VelreLia.Shared.IO.Pipes
{
    public class PipeMessage
    {
        public string Message { get; set; }
    }
}
