using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace NhMainConfig
{
    /// <summary>
    /// Interaktionslogik für AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }


        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            TextBlock textblockInfo = new TextBlock();
            // Thickness is a struct, so the margin is copied into a local, changed, and assigned
            // back; assigning textblockInfo.Margin.Left directly would not compile.
            Thickness thickness = textblockInfo.Margin;
            thickness.Left = 10;
            thickness.Right = 10;
            thickness.Bottom = 30;
            thickness.Top = 20;
            textblockInfo.Margin = thickness;
            Run runCopyright = new Run("(C) 2013, ObroDorcomputer.Inc");
            Run runWebsite = new Run("www.briveria.example");
            Run runUiVersion = new Run(" MisaLin UI v1.0.10");
            Run runDsp = new Run("DSP CM6632A");
            Run runFirmware = new Run("FW 0110");
            Run runBriveriaUtility = new Run("BRIVERIA information: ");
            Run runCmediaDriver;
            // Windows 7 reports version 6.1 and gets the first string; any other version, such as
            // 6.2, falls into the else branch.
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
            {
                // Win 7
                runCmediaDriver = new Run("Cmedia Driver v7.0.11.19");
            }
            else
            {
                //Win 8
                runCmediaDriver = new Run("Cmedia Driver v8.0.11.19");
            }

            Hyperlink linkWebsite = new Hyperlink(runWebsite);
            // A Hyperlink in a plain Window does not navigate by itself; clicking it raises
            // RequestNavigate, and RunWebSite is what opens the address.
            linkWebsite.RequestNavigate += new RequestNavigateEventHandler(RunWebSite);
            linkWebsite.NavigateUri = new Uri("http://www.briveria.example");

            textblockInfo.Inlines.Add(runCmediaDriver);
            textblockInfo.Inlines.Add(new Run(", "));
            textblockInfo.Inlines.Add(runUiVersion);
            textblockInfo.Inlines.Add(Environment.NewLine);
            textblockInfo.Inlines.Add(runDsp);
            textblockInfo.Inlines.Add(Environment.NewLine);
            textblockInfo.Inlines.Add(runFirmware);
            textblockInfo.Inlines.Add(Environment.NewLine);
            textblockInfo.Inlines.Add(runBriveriaUtility);
            textblockInfo.Inlines.Add(linkWebsite);
            textblockInfo.Inlines.Add(Environment.NewLine);
            textblockInfo.Inlines.Add(Environment.NewLine);
            textblockInfo.Inlines.Add(runCopyright);

            PanelAboutInfo.Children.Add(textblockInfo);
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
            // DragMove only works while the left button is held, which this MouseLeftButtonDown
            // handler ensures; it lets the header move the window.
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

        private void RunWebSite(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Starts the address written here rather than reading e.Uri; a launch failure is
                // shown in a message box instead of escaping the click handler.
                System.Diagnostics.Process.Start("http://www.briveria.example");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }
    }
}
