/*
 * Holds one case row for data binding. DoCloseCase, ClassCode, CaseStatus and ValidClassCode raise
 * PropertyChanged when set, so bound views see edits to them. Id, AlisteId, the two dates,
 * CaseTitle and CaseNr are plain properties with no notification.
 */
using System;
using System.ComponentModel;

namespace DMTransferClient.DTO
{
    public class ArchiveCase : INotifyPropertyChanged
    {
        private bool _validCode; 
        private bool _doCloseCase;
        private string _caseStatus;
        private string _classCode;

        public int Id { get; set; }
        public int AlisteId { get; set; }
        public DateTime LastChangeDate { get; set; }
        public bool DoCloseCase
        {
            get { return _doCloseCase; }
            set { _doCloseCase = value; NotifyPropertyChanged("DoCloseCase"); }
        }
        public string CaseTitle { get; set; }
        public string CaseNr { get; set; }
        public DateTime CaseDate { get; set; }
        public string ClassCode
        {
            get { return _classCode; }
            set { _classCode = value; NotifyPropertyChanged("ClassCode"); }
        }
        public string CaseStatus
        {
            get { return _caseStatus; }
            set { _caseStatus = value; NotifyPropertyChanged("CaseStatus"); }
        }
        /// <summary>
        /// This flag is stored apart from ClassCode, and setting ClassCode leaves it unchanged, so
        /// whoever checks a code must set this flag as well.
        /// </summary>
        public bool ValidClassCode
        {
            get
            {
                return _validCode;
            }
            set
            {
                _validCode = value;
                NotifyPropertyChanged("ValidClassCode");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached; with no subscriber a set just stores
        /// the value.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
