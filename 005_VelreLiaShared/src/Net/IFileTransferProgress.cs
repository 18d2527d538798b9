/*
 * Read-only view of a transfer's total bytes, bytes done and percentage.
 */
namespace VelreLia.Shared.Net
{
    public interface IFileTransferProgress
    {
        long TotalBytes { get; }
        long BytesTransferred { get; }
        double PercentComplete { get;}
    }
}
