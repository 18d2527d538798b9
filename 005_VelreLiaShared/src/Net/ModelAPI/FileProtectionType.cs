/*
 * Four file protection kinds with fixed numeric values 0 to 3.
 */
namespace VelreLia.Shared.Net.ModelAPI
{
    public enum FileProtectionType
    {
        Basic = 0,
        PW_Encryption = 1,
        PW_Protection = 2,
        E2E_Encryption = 3
    }
}
