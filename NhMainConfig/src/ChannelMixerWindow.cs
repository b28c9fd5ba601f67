using System.Linq;
using System.Windows;

namespace NhMainConfig
{
    /// <summary>
    /// Lists the channels of the playback layout that MainWindow sets.
    /// </summary>
    public partial class ChannelMixerWindow : Window
    {
        public ChannelMixerWindow()
        {
            InitializeComponent();
        }

        private void _minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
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

        /// <summary>
        /// Takes the texts of MainWindow's AudioConfig list. The channels come in the order of
        /// their speaker mask bits, as MainWindow sets the format; an unknown text is stereo, as
        /// there.
        /// </summary>
        public void SetAudioConfig(string audioConfig)
        {
            string[] channels = { "Front Left", "Front Right", "Center", "Subwoofer", "Rear Left", "Rear Right", "Side Left", "Side Right" };
            switch (audioConfig)
            {
                case "7.1":
                    ChannelMixerListBox.ItemsSource = channels;
                    break;
                case "5.1":
                    ChannelMixerListBox.ItemsSource = channels.Take(6);
                    break;
                case "Quadri":
                    ChannelMixerListBox.ItemsSource = new string[] { channels[0], channels[1], channels[4], channels[5] };
                    break;
                default:
                    ChannelMixerListBox.ItemsSource = channels.Take(2);
                    break;
            }
        }
    }
}
