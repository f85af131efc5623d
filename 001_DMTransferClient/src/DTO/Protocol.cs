/*
 * Holds one protocol record for data binding. Only Godkjent raises PropertyChanged when set, while
 * Id, UtvalgsId and Dato are plain properties whose changes bound views won't see.
 */
using System;
using System.ComponentModel;

namespace DMTransferClient.DTO
{
    public class Protocol : INotifyPropertyChanged
    {
        private bool _godkjent;

        public int Id { get; set; }

        public int UtvalgsId { get; set; }

        public DateTime Dato { get; set; }

        public bool Godkjent
        {
            get { return _godkjent; }
            set { _godkjent = value; NotifyPropertyChanged("Godkjent"); }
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
