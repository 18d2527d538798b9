/*
 * Read-only pair of a file extension and a byte-value string.
 */
using System.ComponentModel.DataAnnotations;

namespace VelreLia.Shared.Net.ModelAPI
{
    public interface IFileFilteringItem
    {
        string Extension { get; }
        string ByteValue { get; }
    }
}
