/*
 * Result of saving an attachment; Ok is the enum's default value.
 */
namespace VelreLia.AddIn.Express.Helpers
{
    public enum AttachmentSaveResultStatus
    {
        Ok,
        Failed
    }
}
