/*
 * The four states a cloud file can have; Available is the default value.
 */
namespace VelreLia.AddIn.Express.Model
{
    public enum CloudFileStatus
    {
        Available,
        Blocked,
        Expired,
        Maxed
    }
}
