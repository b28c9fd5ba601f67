using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

namespace NhSMConfig
{
    public partial class SonicMapperAboutWindow : Window
    {
        public SonicMapperAboutWindow()
        {
            this.InitializeComponent();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBlock tb = new System.Windows.Controls.TextBlock();

            // Thickness is a struct, so the margin is copied, edited and assigned back. Setting
            // tb.Margin.Left directly would not compile.
            Thickness margin = tb.Margin;
            margin.Left = 10.0;
            margin.Right = 10.0;
            margin.Bottom = 30.0;
            margin.Top = 20.0;
            tb.Margin = margin;

            Run runCopyRight = new Run("(C) 2013, Example Hardware Corp");

            Run runWebSite = new Run("www.vendor.example");

            Run runSonicMapper = new Run("Sonic Radar v1.0.10");
            Run runDirectX = new Run("DirectX 9, DirectX 10, DirectX 11");
            Run runOpenGL = new Run("OpenGL");

            Hyperlink hl = new Hyperlink(runWebSite);
            hl.RequestNavigate += new RequestNavigateEventHandler(RunWebSite);
            hl.NavigateUri = new System.Uri("http://www.vendor.example");

            // Strings added to Inlines become runs, and each NewLine entry puts the next item on
            // its own line.
            tb.Inlines.Add(runSonicMapper);
            tb.Inlines.Add(System.Environment.NewLine);
            tb.Inlines.Add(runDirectX);
            tb.Inlines.Add(System.Environment.NewLine);
            tb.Inlines.Add(runOpenGL);
            tb.Inlines.Add(System.Environment.NewLine);
            tb.Inlines.Add(runCopyRight);
            tb.Inlines.Add(System.Environment.NewLine);
            tb.Inlines.Add(hl);

            PanelAboutInfo.Children.Add(tb);
        }

        private void _minimize_Click(object sender, RoutedEventArgs e)
        {
            base.WindowState = System.Windows.WindowState.Minimized;
        }

        private void _close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this MouseLeftButtonDown handler
            // ensures.
            DragMove();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Starts the fixed web address as a process instead of navigating inside the window. Any
        /// failure is shown in a message box.
        /// </summary>
        private void RunWebSite(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example");
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }
    }
}
