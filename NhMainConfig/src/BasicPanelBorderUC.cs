using System.Windows.Controls;

namespace NhMainConfig
{
    /// <summary>
    /// The basic right panel. MainWindow only declares a field of it and shows the advanced one,
    /// AdvPanelBorderUC.
    /// </summary>
    public class BasicPanelBorderUC : UserControl
    {
    }
}
