/*
 * Holds one card attachment's details for display, each property set through the base class's
 * SetProperty. Two getters compute their values instead of returning the stored ones: FileName
 * shortens long names to 200 characters, and IsImageType checks FileType. GetPermanentFileKey
 * joins the optional company Guid, ID and that shortened FileName into a slash-separated key, so
 * the key can never hold more than 200 characters of file name.
 */
using System;
using Lanrinex.Models;

namespace Lanrinex.ViewModels.Cards
{
    public class AttachmentViewModel : BaseViewModel
    {
        public AttachmentViewModel() { }

        private int _projectBoardCardAttachmentId;
        public int ProjectBoardCardAttachmentId
        {
            get { return _projectBoardCardAttachmentId; }
            set { SetProperty(ref _projectBoardCardAttachmentId, value); }
        }

        private string _previewUrl;
        public string PreviewUrl
        {
            get { return _previewUrl; }
            set { SetProperty(ref _previewUrl, value); }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        private string _fileType;
        public string FileType
        {
            get { return _fileType; }
            set { SetProperty(ref _fileType, value); }
        }

        private long _fileSize;
        public long FileSize
        {
            get { return _fileSize; }
            set { SetProperty(ref _fileSize, value); }

        }

        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value); }

        }

        /// <summary>
        /// Starts as an empty string, so the length check in the getter works before anything is
        /// assigned.
        /// </summary>
        private string _fileName = string.Empty;
        public string FileName
        {
            get
            {
                // Names of 200 characters or fewer come back unchanged.
                if (_fileName.Length > 200)
                {
                    // if filename's length > 200, keep last . and extension in it

                    int index = _fileName.LastIndexOf('.');
                    // For example, a 250-character name whose last '.' is at index 245 has the
                    // 5-character extension ".xlsx". The getter returns the first 195 characters
                    // plus ".xlsx", which is exactly 200.
                    if (index >= 0 && _fileName.Length - index <= 200)
                    {
                        string extension = _fileName.Substring(index);
                        // The extension is at most 200 characters here, so the length passed
                        // to Substring is never negative.
                        return _fileName.Substring(0, 200 - extension.Length) + extension;
                    }
                    // Reached when there is no '.' at all, or when the text after the last '.' is
                    // longer than 200 characters. The name is then simply cut to 200 characters.
                    return _fileName.Substring(0, 200);
                }

                return _fileName;
            }
            set { SetProperty(ref _fileName, value); }
        }

        private DateTime _creationDate;
        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { SetProperty(ref _creationDate, value); }
        }

        private DateTime _uploadDate;
        public DateTime UploadDate
        {
            get => _uploadDate;

            set { SetProperty(ref _uploadDate, value); }
        }

        private UserProfileViewModel _member;
        public UserProfileViewModel Member
        {
            get => _member;

            set { SetProperty(ref _member, value); }
        }

        private bool _isVisibleToCustomer;
        public bool IsVisibleToCustomer
        {
            get { return _isVisibleToCustomer; }
            set { SetProperty(ref _isVisibleToCustomer, value); }
        }


        public bool VisibleToCustomer { get; set; }

        private bool _isCover;

        public bool IsCover
        {
            get { return _isCover; }

            set { SetProperty(ref _isCover, value); }
        }

        private bool _isImageType;
        public bool IsImageType
        {
            get
            {
                // Computed from FileType on every read; any FileType that contains the text
                // "image" counts, with case kept as given.
                return FileType.IndexOf("image") > -1;
            }

            set { SetProperty(ref _isImageType, value); }
        }

        private bool _isNotImageType;

        public bool IsNotImageType
        {
            get
            {
                // Always the opposite of IsImageType, so it depends on FileType as well.
                return !IsImageType;
            }

            set { SetProperty(ref _isNotImageType, value); }
        }

        public Company Company { get; set; }


        private string _attachementUrl;
        public string AttachementUrl
        {
            get { return _attachementUrl; }
            set { SetProperty(ref _attachementUrl, value); }
        }
        /// <summary>
        /// For example, with a company the key is "&lt;Guid&gt;/&lt;ID&gt;/&lt;FileName&gt;", and
        /// without one it is "&lt;ID&gt;/&lt;FileName&gt;". The FileName used is the shortened one
        /// from the getter.
        /// </summary>
        public virtual string GetPermanentFileKey()
        {
            if (Company == null)
            {
                return ID + "/" + FileName;
            }

            return Company.Guid + "/" + ID + "/" + FileName;
        }


    }
}
