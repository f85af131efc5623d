/*
 * Holds one archive entry for data binding and its optional link to a DocumasterSerie. ArchiveId,
 * DocumasterSerie and EnableCreateArchive raise PropertyChanged when set. ArchiveName does not,
 * and IsLinked and IsNotLinked are worked out from the serie field on each read.
 */
using System.ComponentModel;

namespace DMTransferClient.DTO
{
    public class Archive : INotifyPropertyChanged
    {
        private int _ArchiveId;
        private DocumasterSerie _DocumasterSerie;
        private bool _EnableCreateArchive;
        public int ArchiveId
        {
            get { return _ArchiveId; }
            set { _ArchiveId = value; NotifyPropertyChanged("ArchiveId"); }
        }
        public string ArchiveName { get; set; }
        /// <summary>
        /// Setting the serie also sets EnableCreateArchive: null gives true and any serie gives
        /// false. Each assignment therefore raises two change events, one for DocumasterSerie and
        /// one for EnableCreateArchive.
        /// </summary>
        public DocumasterSerie DocumasterSerie { get { return _DocumasterSerie; } set { _DocumasterSerie = value; NotifyPropertyChanged("DocumasterSerie"); EnableCreateArchive = _DocumasterSerie == null; } }
        public bool EnableCreateArchive { get { return _EnableCreateArchive; } set { _EnableCreateArchive = value; NotifyPropertyChanged("EnableCreateArchive"); } }
        public bool IsLinked
        {
            get { return _DocumasterSerie != null; }
        }
        public bool IsNotLinked
        {
            get { return _DocumasterSerie == null; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
