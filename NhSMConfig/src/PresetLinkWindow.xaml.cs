using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NhSMConfig
{
    /// <summary>
    /// Links detected games to one preset: one check box per game, checked when the game uses this
    /// preset. It edits the config window's Parameters, which that window saves when it closes.
    /// </summary>
    public partial class PresetLinkWindow : Window
    {
        private Preset _preset;
        private GamesManager _gamesManager;

        public PresetLinkWindow(Preset preset, GamesManager gamesManager)
        {
            _preset = preset;
            _gamesManager = gamesManager;
            this.InitializeComponent();
        }

        /// <summary>
        /// The boxes are checked before their handlers are attached, so filling the list links
        /// nothing.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            PresetNameText.SetResourceReference(TextBlock.TextProperty, _preset.Name);

            foreach (Game game in _gamesManager.ListOfGame)
            {
                CheckBox gameCheckBox = new CheckBox();
                gameCheckBox.Content = game.Name;
                gameCheckBox.Tag = game;
                gameCheckBox.IsChecked = (game.PresetID == _preset.ID);
                gameCheckBox.Checked += new RoutedEventHandler(Game_Checked);
                gameCheckBox.Unchecked += new RoutedEventHandler(Game_Unchecked);
                PanelGameList.Children.Add(gameCheckBox);
            }
        }

        private void Game_Checked(object sender, RoutedEventArgs e)
        {
            ((Game)((CheckBox)sender).Tag).PresetID = _preset.ID;
        }

        /// <summary>
        /// -1 is the PresetID of a game linked to no preset, as AddGame creates it.
        /// </summary>
        private void Game_Unchecked(object sender, RoutedEventArgs e)
        {
            ((Game)((CheckBox)sender).Tag).PresetID = -1;
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
