/*
 * Shared base for view models, derived from the Syncfusion TextMessage type and implementing
 * INotifyPropertyChanged itself. Every settable property stores its value through SetProperty,
 * which skips equal values and raises PropertyChanged with the calling property's name. The
 * constructor calls the virtual InitializeSignalR hook, which is empty here. Read-only helpers
 * report whether the record is new and which platform is running.
 */
using System;


using Syncfusion.XForms.Chat;
using Lanrinex.Support;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Lanrinex.ViewModels
{
  
	public class BaseViewModel : TextMessage, INotifyPropertyChanged
	{
        private int _id;
        private bool _canAdd;
        private bool _canEdit;
        private bool _canDelete;
        private int _version;
        private bool _isBusy;
        private bool _isDirty;
        private string _pageTitle = string.Empty;
        private string _NoDataImgUrl = string.Empty;

		public BaseViewModel()
		{
            // A derived override runs before the derived constructor body, so fields that body
            // assigns still hold their defaults inside the override.
            InitializeSignalR();
		}

        public bool CanAdd
        {
            get { return _canAdd; }
            set  {
                SetProperty(ref _canAdd, value);
            }
        }

        public bool CanEdit
        {
            get { return _canEdit; }
            set
            {
                SetProperty(ref _canEdit, value);
            }
        }

        public bool CanDelete
        {
            get { return _canDelete; }
            set
            {
                SetProperty(ref _canDelete, value);
            }
        }

        public int Version
        {
            get { return _version; }
            set
            {
                SetProperty(ref _version, value);
            }
        }

        public int ID
        {
            get { return _id; }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        protected virtual void InitializeSignalR() { }

        public string NoDataImgUrl
        {
            get { return _NoDataImgUrl; }
            set
            {
                SetProperty(ref _NoDataImgUrl, value);
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                SetProperty(ref _isBusy, value);
            }
        }

        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                SetProperty(ref _isDirty, value);
            }
        }

        /// <summary>
        /// Computed from ID, so a change of ID raises PropertyChanged for "ID" but not for "IsNew".
        /// </summary>
        public bool IsNew => ID == 0;

		public string PageTitle
		{
			get
			{
				return _pageTitle;
			}
			set
			{
				SetProperty(ref _pageTitle, value);
			}
		}

        protected bool SetProperty<T>(
            ref T backingStore,
            T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            // Equal values return false with no callback and no event, so setting IsBusy to true
            // twice notifies only once.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // The callback runs after the new value is stored but before PropertyChanged is
            // raised.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public bool IsDeviceAndroid
        {
            get
            {
				// Exact string comparison against Xamarin.Forms' platform name.
				return Device.RuntimePlatform == "Android" ? true : false;
            }
        }

		public bool IsDeviceiOS
		{
			get
			{
				return Device.RuntimePlatform == "iOS" ? true : false;
			}
		}

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise PropertyChanged event
        /// </summary>
        /// <exclude />
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
