using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DMTransferClient
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        /// <summary>
        /// Loads the XAML and draws eight dots on a ring in Canvas1, fading round the circle.
        /// </summary>
        public CircularProgressBar()
        {
            InitializeComponent();
            for (int i = 0; i < 8; i++)
            {
                Ellipse dot = new Ellipse() { Width = 8, Height = 8, Fill = Brushes.SteelBlue, Opacity = 1.0 - i / 8.0 };
                Canvas.SetLeft(dot, 12 + 12 * Math.Cos(i * Math.PI / 4));
                Canvas.SetTop(dot, 12 + 12 * Math.Sin(i * Math.PI / 4));
                Canvas1.Children.Add(dot);
            }
        }
    }
}
