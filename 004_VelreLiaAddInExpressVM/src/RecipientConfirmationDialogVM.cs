/*
 * View model for confirming recipients and attached files before sending. The Load command
 * rebuilds both lists as selectable items. Items start unselected when the add-in requires
 * confirmation, and they are wired to listeners that keep the "select all" flags and EnableOK
 * current. The select-all setters push one value to every item, and the per-item listeners pull
 * the aggregate state back, so both directions stay in step.
 */
using System.Collections.Generic;
using System.IO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using VelreLia.AddIn.Express.VM.Model;
using GalaSoft.MvvmLight.Threading;
using System.Linq;
using System.ComponentModel;

namespace VelreLia.AddIn.Express.VM
{
    public class RecipientConfirmationDialogVM : ViewModelBase
    {        
        /// <summary>
        /// These are plain Lists that raise no change events, so after rebuilding them the view is
        /// told through explicit Recipients and Files notifications.
        /// </summary>
        public List<SelectableItem> Recipients { get; } = new List<SelectableItem>();

        public List<SelectableItem> Files { get; } = new List<SelectableItem>();

        private int TotalFiles { get; set; }

        public RecipientConfirmationDialogVM()
        {
        }

        private bool _SelectAllRecipients = false;

        private bool _SelectAllFiles = false;

        public bool EnableOK {
            get    {
                // All() is true for an empty list, so with no recipients and no files the OK
                // button is enabled.
                return Recipients.All(r => r.IsSelected) && Files.All(f => f.IsSelected);
            }
        }

        public bool ConfirmAllRecipients
        {
            get
            {
                return ViewModelLocator.AddinModuleService.ConfirmAllRecipients;
            }
        }

        public bool ConfirmAllAttachments
        {
            get
            {
                return ViewModelLocator.AddinModuleService.ConfirmAllAttachments;
            }
        }

        public bool SelectAllRecipients
        {
            get => _SelectAllRecipients;
            set
            {
                // Writes the backing field directly, then sets each item. Each item's change then
                // runs RecipientsListener, which recomputes the same flag from the items.
                _SelectAllRecipients = value;
                Recipients.ForEach(r => r.IsSelected = value);
        
                RaisePropertyChanged("EnableOK");
            }
        }

        public bool SelectAllFiles
        {
            get => _SelectAllFiles;
            set
            {
                _SelectAllFiles = value;
                Files.ForEach(r => r.IsSelected = value);

                RaisePropertyChanged("EnableOK");
            }
        }

        private RelayCommand<RecipientConfirmationArgs> _LoadCommand;

        public RelayCommand<RecipientConfirmationArgs> LoadCommand
        {
            get
            {
                return _LoadCommand ?? (_LoadCommand = new RelayCommand<RecipientConfirmationArgs>((RecipientConfirmationArgs args) =>
                {
                    // Recipients 
                    UpdatePropertyChangedListeners(Recipients, false);
                    // Handlers are removed from the old items before the lists are cleared, so
                    // discarded items no longer call back into this view model.
                    UpdatePropertyChangedListeners(Files, false);
                    Recipients.Clear();
                    if (args.recipients != null)
                    {
                        var confirmTrue = ViewModelLocator.AddinModuleService.ConfirmRecipients;
                        // With confirmation required, each item starts unselected; for example
                        // ConfirmRecipients true keeps EnableOK false until the user ticks every
                        // recipient. The external flag travels along in Flag.
                        Recipients.AddRange(args.recipients.Select(r => new SelectableItem { IsSelected = !confirmTrue, Name = r.Address, Flag = r.IsExternal }));
                    }

                    Files.Clear();
                    if (args.attachments != null)
                    {

                        // Attachments and files share the Files list and the same confirmation
                        // setting, so one select-all covers both.
                        var confirmTrue = ViewModelLocator.AddinModuleService.ConfirmAttachments;
                        foreach (var a in args.attachments)
                        {
                            ++TotalFiles;
                            Files.Add(new SelectableItem { Name = a.DisplayName, IsSelected = !confirmTrue });
                        }
                    }

                    if (args.files != null)
                    {
                        var confirmTrue = ViewModelLocator.AddinModuleService.ConfirmAttachments;
                        foreach (var f in args.files)
                        {
                            // Only the file name part of the location is shown; for example,
                            // "C:\docs\a.pdf" is listed as "a.pdf".
                            Files.Add(new SelectableItem { Name = Path.GetFileName(f.FileLocation), IsSelected = !confirmTrue });
                        }
                    }
                    // Listeners are attached only after the lists are filled, so building the
                    // items raises no per-item recalculations.
                    UpdatePropertyChangedListeners(Recipients, true);
                    UpdatePropertyChangedListeners(Files, true);
                    // The backing fields are set instead of the properties, because the setters
                    // would overwrite every item's initial selection.
                    _SelectAllRecipients = Recipients.All(r => r.IsSelected);
                    _SelectAllFiles = Files.All(r => r.IsSelected);

                    RaisePropertyChanged("SelectAllRecipients");
                    RaisePropertyChanged("SelectAllFiles");
                    RaisePropertyChanged("Recipients");
                    RaisePropertyChanged("Files");
                    RaisePropertyChanged("EnableOK");
                }, args => true));        // CanCanExecute
            }
        }

        /// <summary>
        /// Chooses the handler by comparing the collection's identity with the two lists; any other
        /// collection is left untouched. The lists can be passed here because SelectableItem
        /// implements INotifyPropertyChanged and IEnumerable is covariant.
        /// </summary>
        private void UpdatePropertyChangedListeners(IEnumerable<INotifyPropertyChanged> collection, bool attach)
        {
            if (collection == Recipients)
            {
                if (attach) foreach (var item in collection) item.PropertyChanged += RecipientsListener;
                else foreach (var item in collection) item.PropertyChanged -= RecipientsListener;
            }
            else if (collection == Files)
            {
                if (attach) foreach (var item in collection) item.PropertyChanged += FilesListener;
                else foreach (var item in collection) item.PropertyChanged -= FilesListener;
            }
        }

        /// <summary>
        /// Reacts only to IsSelected changes. It recomputes select-all from all the items and
        /// re-raises it with EnableOK, so ticking the last item turns both on.
        /// </summary>
        private void RecipientsListener(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                _SelectAllRecipients = Recipients.All(r => r.IsSelected);
                RaisePropertyChanged("SelectAllRecipients");
                RaisePropertyChanged("EnableOK");
            }
        }

        private void FilesListener(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                _SelectAllFiles = Files.All(r => r.IsSelected);
                RaisePropertyChanged("SelectAllFiles");
                RaisePropertyChanged("EnableOK");
            }
        }
    }
}
