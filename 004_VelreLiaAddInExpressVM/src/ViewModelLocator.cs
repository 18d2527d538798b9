/*
 * Static access point that registers the dialog and pane view models and the password service with
 * the SimpleIoc default container, then exposes services and view models as static properties.
 * Each service property resolves its instance from the container on every read, and the view model
 * properties create a fresh instance each time.
 */
using GalaSoft.MvvmLight.Ioc;

namespace VelreLia.AddIn.Express.VM
{
    public class ViewModelLocator
    {
        /// <summary>
        /// The static constructor runs before any member of this class is first used, so these
        /// registrations exist before any property below resolves them.
        /// </summary>
        static ViewModelLocator()
        {
            SimpleIoc.Default.Register<PasswordSettingsDialogVM>();
            SimpleIoc.Default.Register<RecipientConfirmationDialogVM>();
            SimpleIoc.Default.Register<InspectorFilesPaneVM>();
            SimpleIoc.Default.Register<InspectorRequestPaneVM>();
            // Requests for the password strength service resolve to PasswordGenerator.
            SimpleIoc.Default.Register<IPasswordStrengthService, PasswordGenerator>();
        }

        public static void Cleanup()
        {
        }

        #region Dependency Injection

        /// <summary>
        /// Only the view models and the password service are registered here; every other service
        /// must be registered in the container before its property is first read.
        /// </summary>
        public static IDialogService DialogService { get { return SimpleIoc.Default.GetInstance<IDialogService>(); } }

        public static IAddinModuleService AddinModuleService { get { return SimpleIoc.Default.GetInstance<IAddinModuleService>(); } }

        public static IPasswordStrengthService PasswordService { get { return SimpleIoc.Default.GetInstance<IPasswordStrengthService>(); } }

        public static IResourceService ResourceService { get { return SimpleIoc.Default.GetInstance<IResourceService>(); } }

        public static ILanguageService LanguageService { get { return SimpleIoc.Default.GetInstance<ILanguageService>(); } }

        public static IOutlookService OutlookService { get { return SimpleIoc.Default.GetInstance<IOutlookService>(); } }    
        #endregion

        #region ViewModels

        public static PasswordSettingsDialogVM PasswordSettings
        {
            get
            {
                // GetInstanceWithoutCaching builds a new view model on each read, so two dialogs
                // never share validation or selection state.
                return SimpleIoc.Default.GetInstanceWithoutCaching<PasswordSettingsDialogVM>();
            }
        }

        public static RecipientConfirmationDialogVM RecipientConfirmation
        {
            get
            {
                return SimpleIoc.Default.GetInstanceWithoutCaching<RecipientConfirmationDialogVM>();
            }
        }

        public static InspectorFilesPaneVM FilesPane
        {
            get
            {
                return SimpleIoc.Default.GetInstanceWithoutCaching<InspectorFilesPaneVM>();
            }
        }

        public static InspectorRequestPaneVM RequestPane
        {
            get
            {
                return SimpleIoc.Default.GetInstanceWithoutCaching<InspectorRequestPaneVM>();
            }
        }

        #endregion
    }
}
