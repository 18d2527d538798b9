/*
 * Bindable wrapper around one attachment's path, name, archive URL and version, plus two UI flags.
 * Its setters raise PropertyChanged through ObservableObject.Set, which notifies only when a value
 * changes. The model constructor and ToFileModel convert to and from FileModel.
 */
using System.IO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using VelreLia.AddIn.Express.VM.Model;

namespace VelreLia.AddIn.Express.VM
{
    public class FileVM : ObservableObject
    {
        #region data members
        //Controls if the item is selected for removal
        private bool _IsSelected;
        //Controls if the item is an external item or is to be deleted after clean.
        private bool _IsExternal;
        //Holds the file location
        private string _FileLocation;
        //Holds the file name
        private string _FileName;
        //Holds the archive url for the file
        private string _ArchiveUrl;
        /// <summary>
        /// Version string carried over from and back to FileModel; the path constructor leaves it
        /// null.
        /// </summary>
        private string _Version;
        #endregion

        /// <summary>
        /// Takes the name from the path's last segment, e.g. C:\docs\a.pdf gives a.pdf; ArchiveUrl
        /// and Version stay null.
        /// </summary>
        public FileVM(string fileLocation)
        {
            _FileLocation = fileLocation;
            _FileName = Path.GetFileName(fileLocation);
        }

        /// <summary>
        /// Copies the four model fields; IsSelected and IsExternal start false because FileModel
        /// does not supply them.
        /// </summary>
        public FileVM(FileModel model)
        {
            _FileName = model.FileName;
            _FileLocation = model.FileLocation;
            _ArchiveUrl = model.ArchiveUrl;
            _Version = model.Version;
        }

        #region properties
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                Set(ref _IsSelected, value);
            }
        }

        public bool IsExternal
        {
            get
            {
                return _IsExternal;
            }
            set
            {
                Set(ref _IsExternal, value);
            }
        }

        public string FileLocation
        {
            get
            {
                return _FileLocation;
            }
            set
            {
                Set(ref _FileLocation, value);
            }
        }

        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                Set(ref _FileName, value);
            }
        }


        public string ArchiveUrl
        {
            get { return _ArchiveUrl; }
            set { Set(ref _ArchiveUrl, value); }
        }

        public string Version
        {
            get { return _Version; }
            set { Set(ref _Version, value); }
        }
        #endregion

        /// <summary>
        /// Builds a fresh FileModel from the four stored fields. IsSelected and IsExternal are left
        /// out, so they do not survive a round trip through FileModel.
        /// </summary>
        public FileModel ToFileModel()
        {
            return new FileModel() {FileLocation = _FileLocation, FileName = _FileName, ArchiveUrl = _ArchiveUrl, Version = _Version};
        }
    }
}
