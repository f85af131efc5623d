// Stand-in for the ProgressViewer library's ProgressWindow: a plain WPF window that shows a title,
// a line of text and a running progress bar.
using System.Windows;
using System.Windows.Controls;

namespace ProgressViewer
{
    public class ProgressWindow : Window
    {
        private readonly TextBlock _text = new TextBlock { Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap };

        public ProgressWindow()
        {
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(_text);
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 18 });
            Content = panel;
        }

        /// <summary>Sets the window's title and the text shown above the progress bar.</summary>
        public void ShowWorkProgress(string title, string text)
        {
            Title = title;
            _text.Text = text;
        }
    }
}
