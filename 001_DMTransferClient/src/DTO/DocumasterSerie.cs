/*
 * Identifies a serie by Id and Title, with change notification on both.
 */
using System.ComponentModel;

namespace DMTransferClient.DTO
{
    public class DocumasterSerie : INotifyPropertyChanged
    {
        private long _Id;
        private string _Title;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public long Id { get { return _Id; } set { _Id = value; NotifyPropertyChanged("Id"); } }
        public string Title { get { return _Title; } set { _Title = value; NotifyPropertyChanged("Title"); } }

        /// <summary>
        /// Equality uses Id alone: two instances with Id 5 and different titles compare equal. An
        /// argument that is null or not a serie gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var serie = obj as DocumasterSerie;
            if (serie == null) return false;
            return this.Id == serie.Id;
        }

        /// <summary>
        /// Matches Equals by hashing only Id. Changing Id while the instance is in a hash set or
        /// dictionary leaves it under the old hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
