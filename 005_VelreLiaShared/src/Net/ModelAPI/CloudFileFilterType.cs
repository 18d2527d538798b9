/*
 * Two filter modes, with Deny fixed at 0 and Allow at 1.
 */
using System.ComponentModel.DataAnnotations;

namespace VelreLia.Shared.Net.ModelAPI
{
    public enum CloudFileFilterType
    {
        Deny = 0, Allow = 1
    }
}
