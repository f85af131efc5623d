using System.Windows;
using System.Windows.Controls;

namespace DMTransferClient
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        /// <summary>
        /// Only loads the XAML; Canvas1 starts empty.
        /// </summary>
        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
