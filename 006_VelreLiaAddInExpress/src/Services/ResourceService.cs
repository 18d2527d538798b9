/*
 * Each property returns AddinResource's member of the same name, unchanged, to callers of
 * IResourceService. Every property is expression-bodied, so AddinResource is read again on each
 * get and no text is kept in this class.
 */
using VelreLia.AddIn.Express.VM;

namespace VelreLia.AddIn.Express.Services
{
    /// <summary>
    /// The view models' texts, taken from the add-in's resources (AddinResource).
    /// </summary>
    public class ResourceService : IResourceService
    {
        public string Password => AddinResource.Password;
        public string Email => AddinResource.Email;
        /// <summary>
        /// This text is handed out as stored, because this class formats nothing into it or into
        /// any other text.
        /// </summary>
        public string PWHasToBeMinNChars => AddinResource.PWHasToBeMinNChars;
        public string PasswordsDoNotMatch => AddinResource.PasswordsDoNotMatch;
        public string CautionRightRecipients => AddinResource.CautionRightRecipients;
        public string Tip => AddinResource.Tip;
        public string CopiedToClipboard => AddinResource.CopiedToClipboard;
        public string CopyToClipboard => AddinResource.CopyToClipboard;
        public string SHarePW => AddinResource.SHarePW;
        /// <summary>
        /// VeryWeak through VeryStrong are forwarded one for one, and choosing among them happens
        /// outside this class.
        /// </summary>
        public string VeryWeak => AddinResource.VeryWeak;
        public string Weak => AddinResource.Weak;
        public string Good => AddinResource.Good;
        public string Strong => AddinResource.Strong;
        public string VeryStrong => AddinResource.VeryStrong;
        public string ReAddBlockedText => AddinResource.ReAddBlockedText;
        public string ReAddOverSizeTitle => AddinResource.ReAddOverSizeTitle;
        public string ReAddOverSizeText => AddinResource.ReAddOverSizeText;
    }
}
