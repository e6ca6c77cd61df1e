/*
 * A notifying record of a resource listed under a marker, holding its catalogue details plus
 * download state that views can bind to. Each setter writes its field and calls OnPropertyChanged
 * with the property name.
 */
using MiteRia.Data.Interface;

using Util.MVVM;

namespace MiteRia.Data
{
    public class Resource : NotifyBase<Resource>, IResource
    {
        #region Properties

        private int _id;
        private string _extension;
        private int _size;
        private string _title;
        private string _details;
        private bool _downloading;
        private double _downloadPercent;

        public int Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("Id"); }
        }
        public string Extension
        {
            get { return _extension; }
            set { _extension = value; OnPropertyChanged("Extension"); }
        }
        /// <summary>
        /// Size is an int, so values above int.MaxValue cannot be held here.
        /// </summary>
        public int Size
        {
            get { return _size; }
            set { _size = value; OnPropertyChanged("Size"); }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }
        public string Details
        {
            get { return _details; }
            set { _details = value; OnPropertyChanged("Details"); }
        }
        public bool Downloading
        {
            get { return _downloading; }
            set { _downloading = value; OnPropertyChanged("Downloading"); }
        }
        public double DownloadPercent
        {
            get { return _downloadPercent; }
            set { _downloadPercent = value; OnPropertyChanged("DownloadPercent"); }
        }
        #endregion
        #region Methods
        public bool Equals(IResource val)
        {
            // Only the catalogue fields are compared, so a resource in the middle of a download
            // still equals its idle copy. A null argument gives false.
            return val != null
                && val.Id == this.Id
                && val.Extension == this.Extension
                && val.Size == this.Size
                && val.Title == this.Title
                && val.Details == this.Details;
        }
        #endregion
    }
}
