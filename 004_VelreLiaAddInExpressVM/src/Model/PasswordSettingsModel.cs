/*
 * Carries a chosen password, whether it goes out in a separate email, and a language code.
 * ToString joins localized labels with the password and that flag.
 */
namespace VelreLia.AddIn.Express.VM.Model
{
    public class PasswordSettingsModel
    {
        public string Password { get; set; }
        public bool SendInSeperateEmail { get; set; }
        public string  PwEmailLangCode { get; set; }

        public override string ToString()
        {
            return ViewModelLocator.ResourceService.Password + " = " + Password + ", " + ViewModelLocator.ResourceService.Email + " = " + SendInSeperateEmail;
        }
    }
}
