/*
 * Bindable list entry with a name, a selection flag and a second boolean, Flag. Each setter goes
 * through ObservableObject.Set, which raises PropertyChanged only when the value actually changes,
 * so assigning the same value again notifies no binding.
 */
using GalaSoft.MvvmLight;

namespace VelreLia.AddIn.Express.VM
{
    public class SelectableItem : ObservableObject
    {
        #region data members
        //Controls if the item is selected for removal
        private bool _IsSelected;

        private string _Name;

        private bool _Flag;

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

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                Set(ref _Name, value);
            }
        }

        public bool Flag
        {
            get
            {
                return _Flag;
            }
            set
            {
                Set(ref _Flag, value);
            }
        }
        #endregion
    }
}
