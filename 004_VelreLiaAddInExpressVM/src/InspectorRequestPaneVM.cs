/*
 * Holds two bindable values for the request pane, the Armed flag and RequestMessage; both setters
 * go through ViewModelBase.Set, which notifies only on change. Its one command,
 * RemoveSelectedAttachmentsCommand, removes nothing: it only re-raises the RequestMessage
 * notification so bindings read the current text again.
 */
using System.Collections.Concurrent;
using GalaSoft.MvvmLight.Command;

namespace VelreLia.AddIn.Express.VM
{
    public class InspectorRequestPaneVM : GalaSoft.MvvmLight.ViewModelBase
    {
        #region data members
        //Holds the check arm value
        private bool _Armed;
        //Holds the request message
        private string _RequestMessage;
        #endregion

        public InspectorRequestPaneVM()
        {
        }

        #region properties
        //Holds the arm property
        public bool Armed
        {
            get { return _Armed; }
            set { Set(ref _Armed, value); }
        }

        //Holds the request message
        public string RequestMessage
        {
            get { return _RequestMessage; }
            set { Set(ref _RequestMessage, value); }
        }
        #endregion

        #region bindings
        GalaSoft.MvvmLight.Command.RelayCommand _RemoveSelectedAttachmentsCommand;
        /// <summary>
        /// Remove the selected attachments aka items
        /// </summary>
        public RelayCommand RemoveSelectedAttachmentsCommand
        {
            get
            {
                if (_RemoveSelectedAttachmentsCommand == null)
                {
                    // Built on first read and cached; CanExecute returns true, so the command
                    // stays enabled.
                    _RemoveSelectedAttachmentsCommand = new RelayCommand(() => {
                        this.RaisePropertyChanged("RequestMessage");
                    }
                    , () => {
                    return true;
                    });
                }
                return _RemoveSelectedAttachmentsCommand;
            }
        }
        #endregion
    }

}
