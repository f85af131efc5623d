/*
 * A WPF dialog that loads the classification codes of one archive list from the database and shows
 * them as a tree for the user to pick one. FetchClassCodes reads every row into flatCodeList. It
 * then adds each code with no parent to ClassCodes and calls MakeHierarchicalList to hang the
 * children under it. Choosing a tree node copies its code into NewCode, which notifies bindings
 * and sets NewCodeIset. The OK and Cancel buttons set DialogResult. FetchClassCodes must run after
 * the constructor, because it adds to the ClassCodes collection created there.
 */
using DMTransferClient.DTO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DMTransferClient
{
    /// <summary>
    /// Interaction logic for ArchiveCodeSelector.xaml
    /// </summary>
    public partial class ArchiveCodeSelector : Window, INotifyPropertyChanged
    {
        private string _newCode;
        private bool _newCodeIsSet;
        /// <summary>
        /// Every code row of the archive list last fetched; it is null until FetchClassCodes runs,
        /// and MakeHierarchicalList reads it.
        /// </summary>
        List<ClassCode> flatCodeList;

        public ArchiveCodeSelector()
        {
            InitializeComponent();
            ClassCodes = new ObservableCollection<ClassCode>();
            // The window is its own binding source, so the XAML binds directly to ClassCodes,
            // NewCode and NewCodeIset.
            this.DataContext = this;
        }

        public string CurrentCode { get; set; }

        public string NewCode
        {
            get { return _newCode; }
            set { _newCode = value;
                NotifyPropertyChanged("NewCode");
                // NewCodeIset is only ever set to true here; an empty string leaves it as it was,
                // and nothing in this class sets it back to false.
                if(_newCode != "")
                {
                    NewCodeIset = true;
                }
            }
        }
        public bool NewCodeIset
        {
            get { return _newCodeIsSet; }
            set { _newCodeIsSet = value;
                NotifyPropertyChanged("NewCodeIset");
            }
        }
        public ObservableCollection<ClassCode> ClassCodes { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty property name in PropertyChangedEventArgs tells WPF that every property may
        /// have changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// NULL Navn or Far values become "". For example, rows A (Far NULL) and A1 (Far "A") give
        /// one root A whose ClassCodes holds A1. Roots are appended to ClassCodes without clearing
        /// it first.
        /// </summary>
        public void FetchClassCodes(string connectionstring, int ArchiveId)
        {
            flatCodeList = new List<ClassCode>();
            var rdr = DBUtils.GetReaderFromSql(connectionstring, "SELECT KKode, Far, Navn FROM tbArkivkoder WHERE AListeId = @AListeId order by KKode",false,
                                                            new System.Data.SqlClient.SqlParameter("AListeId", ArchiveId));
            while (rdr.Read())
            {
                ClassCode c = new ClassCode()
                {
                    Code = (string)rdr["KKode"],
                    CodeName = rdr["Navn"] !=DBNull.Value ?(string)rdr["Navn"]:"",
                    ParentCode = rdr["Far"] !=DBNull.Value ? (string)rdr["Far"]:""
                };
                flatCodeList.Add(c);
            }
            rdr.Close();
            foreach(ClassCode code in flatCodeList.Where(c => c.ParentCode == ""))
            {
                ClassCodes.Add(code);
                MakeHierarchicalList(code);
            }
        }
        public void MakeHierarchicalList(ClassCode parentCode)
        {
            // Depth-first: each child is attached and its own children are filled in before the
            // next sibling. A code whose Far matches no fetched code is never attached anywhere.
            foreach(ClassCode code in flatCodeList.Where(x => x.ParentCode == parentCode.Code))
            {
                parentCode.ClassCodes.Add(code);
                MakeHierarchicalList(code);
            }
        }

        private void tvaCodes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            NewCode = (e.NewValue as ClassCode).Code;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it, and ShowDialog
            // returns this value.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }

}
