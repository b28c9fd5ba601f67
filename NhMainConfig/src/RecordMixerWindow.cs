/*
 * Shows a caller-supplied list of audio devices in a list box, with header dragging and minimize
 * and close buttons; the window loads no data itself, so SetAudioDeviceList provides its only
 * content.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NhMainConfig
{
    /// <summary>
    /// Interaktionslogik für RecordMixerWindow.xaml
    /// </summary>
    public partial class RecordMixerWindow : Window
    {
        public RecordMixerWindow()
        {
            InitializeComponent();
        }


        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
        }


        private void _minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void _close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The list box is bound to the given collection itself, so later changes show only if it
        /// raises collection-change notifications; because InitializeComponent runs in the
        /// constructor, this can be called before the window is shown.
        /// </summary>
        public void SetAudioDeviceList(ICollection<AudioDevice> audioDeviceList)
        {
            RecordMixerListBox.ItemsSource = audioDeviceList;
        }
    }
}
