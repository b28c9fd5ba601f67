using System.Windows;

namespace NhMainConfig
{
    /// <summary>
    /// The beam-forming plug-in's window. The plug-in is off in this product (MainWindow hides its
    /// controls), so the window holds nothing to set.
    /// </summary>
    public partial class BeamFormingWindow : Window
    {
        public BeamFormingWindow()
        {
            InitializeComponent();
        }

        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Both the header's close button and OK close the window.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
