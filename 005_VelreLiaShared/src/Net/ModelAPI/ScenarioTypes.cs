/*
 * Three scenario kinds, numbered explicitly from 0 to 2.
 */
namespace VelreLia.Shared.Net.ModelAPI
{
    public enum ScenarioTypes
    {
        PublicUpload = 0,
        UploadRequest = 1,
        AttachmentsSendOp = 2
    }
}
