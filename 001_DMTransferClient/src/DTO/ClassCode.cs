using System.Collections.ObjectModel;

namespace DMTransferClient.DTO
{
    /// <summary>
    /// A code of tbArkivkoder; ParentCode is its Far, "" for a root. ClassCodes holds the children
    /// and is never null, so the tree can add to it.
    /// </summary>
    public class ClassCode
    {
        public ClassCode()
        {
            ClassCodes = new ObservableCollection<ClassCode>();
        }

        public string Code { get; set; }
        public string CodeName { get; set; }
        public string ParentCode { get; set; }
        public ObservableCollection<ClassCode> ClassCodes { get; set; }
    }
}
