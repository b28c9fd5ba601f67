using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EObnenexSetting = NahimicSettingsIPCLib.ENahimicSetting;
using ObnenexSettingsBaseControl = ZaldeNix.NahimicSettingsBaseControl;
using ObnenexSettingsUserPresetManager = ZaldeNix.NahimicSettingsUserPresetManager;
using System.IO;
using System.Windows.Markup;
using System.Windows.Input;

namespace ZaldeNix
{
    ///***************************************************************************
    /// <summary>
    /// Shows the user presets list
    /// Can be used to add, delete, rename, save and import presets
    /// </summary>
    /// 
    ///***************************************************************************
    [TemplatePart(Name = "PART_NSImportPreset", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NSExportPreset", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NSAddPreset", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NSSavePreset", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NSDelPreset", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NSUserPrestDataGrid", Type = typeof(DataGrid))]
    public partial class ObnenexSettingsUserPresets : ObnenexSettingsBaseControl
    {
        #region dependency_properties

        /// <summary>
        /// The setters below forward to the preset manager singleton, but WPF bindings and styles
        /// write through SetValue and skip them, so only direct assignment in code reaches the
        /// manager.
        /// </summary>
        public static readonly DependencyProperty NSPresetSupportSettingsProperty = DependencyProperty.Register("NSPresetSupportSettings", typeof(NSPresetSupportList), typeof(ObnenexSettingsUserPresets));
        public static readonly DependencyProperty NSPresetDirectoryProperty = DependencyProperty.Register("NSPresetDirectory", typeof(string), typeof(ObnenexSettingsUserPresets));
        public static readonly DependencyProperty NSDefaultPresetDirectoryProperty = DependencyProperty.Register("NSDefaultPresetDirectory", typeof(string), typeof(ObnenexSettingsUserPresets));

        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<ObnenexSettingsUserPresetManager.PresetEventArgs> PresetSaved;
        public event EventHandler<ObnenexSettingsUserPresetManager.PresetEventArgs> PresetLoaded;
        public event EventHandler<ObnenexSettingsUserPresetManager.PresetEventArgs> PresetRenamed;


        /// <summary>
        /// Does nothing if no row is selected. A default preset never gets its Save button changed
        /// here.
        /// </summary>
        public void EnableSaveButton(bool state = true)
        {
            NSPreset preset = (NSPreset)PART_NSUserPrestDataGrid.SelectedItem;
            if (preset != null && !preset.IsDefault)
            {
                PART_NSSavePreset.IsEnabled = state;
            }
        }

        public NSPresetSupportList NSPresetSupportSettings
        {
            get { return (NSPresetSupportList)GetValue(NSPresetSupportSettingsProperty); }
            set
            {
                SetValue(NSPresetSupportSettingsProperty, value);
                ObnenexSettingsUserPresetManager.Instance.NSPresetSupportSettings = value;
            }
        }

        public string NSPresetDirectory
        {
            get { return (string)GetValue(NSPresetDirectoryProperty); }
            set
            {
                SetValue(NSPresetDirectoryProperty, value);
                ObnenexSettingsUserPresetManager.Instance.NSPresetDirectory = value;
            }
        }

        public string NSDefaultPresetDirectory
        {
            get { return (string)GetValue(NSDefaultPresetDirectoryProperty); }
            set
            {
                SetValue(NSDefaultPresetDirectoryProperty, value);
                ObnenexSettingsUserPresetManager.Instance.NSDefaultPresetDirectory = value;
            }
        }
        #endregion dependency_properties

        /// <summary>
        /// IsAcceptAllSettings is set after InitializeComponent, so it is already in place when
        /// Loaded subscribes to settings notifications.
        /// </summary>
        public ObnenexSettingsUserPresets() : base()
        {
            InitializeComponent();
            IsAcceptAllSettings = true;
        }

        #region ObnenexSettingsBaseControl_methods
        
        /// <summary>
        /// Column, ItemsSource and handler setup happens on the first Loaded only, so a control
        /// that is unloaded and loaded again keeps its one Name column and attaches no handler
        /// twice.
        /// </summary>
        private void ObnenexSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            SubscribeToNSetting();

            if (PART_NSUserPrestDataGrid.Columns.Count == 0)
            {
                PART_NSUserPrestDataGrid.AutoGenerateColumns = false;
                DataGridTextColumn nameColumn = new DataGridTextColumn();
                nameColumn.Binding = new System.Windows.Data.Binding("Name");
                PART_NSUserPrestDataGrid.Columns.Add(nameColumn);

                // The grid shows the manager's shared preset collection directly, so adds and
                // deletes made by the manager appear without copying.
                PART_NSUserPrestDataGrid.ItemsSource = ObnenexSettingsUserPresetManager.Instance.Presets;
                PART_NSUserPrestDataGrid.CanUserAddRows = false;
                PART_NSUserPrestDataGrid.CanUserDeleteRows = false;
                PART_NSUserPrestDataGrid.PreviewKeyDown += new KeyEventHandler(OnKeyDown);

                PART_NSUserPrestDataGrid.SelectionMode = DataGridSelectionMode.Single;

                PART_NSUserPrestDataGrid.CanUserResizeColumns = false;
                PART_NSUserPrestDataGrid.CanUserResizeRows = false;
                PART_NSUserPrestDataGrid.CanUserReorderColumns = false;
                PART_NSUserPrestDataGrid.CanUserSortColumns = false;

                PART_NSUserPrestDataGrid.SelectionChanged += new SelectionChangedEventHandler(PART_NSUserPrestDataGrid_SelectionChanged);
                PART_NSUserPrestDataGrid.CellEditEnding += new EventHandler<DataGridCellEditEndingEventArgs>(PART_NSUserPrestDataGrid_CellEditEnding);
                PART_NSUserPrestDataGrid.BeginningEdit += new EventHandler<DataGridBeginningEditEventArgs>(PART_NSUserPrestDataGrid_BeginningEdit);
            }
            // Runs last so the selection is synced only after ItemsSource is set; before that the
            // current preset could not be selected in the grid.
            UpdateCurrentPreset();
        }

        private void ObnenexSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromNSetting();
        }

        /// <summary>
        /// A modified-flag change only refreshes the Save button; a current-preset change refreshes
        /// the selection, the Delete button and the Save button.
        /// </summary>
        public override void Notify(EObnenexSetting eSetting)
        {
            if (eSetting == EObnenexSetting.eNSI_IsPresetModified)
            {
                UpdateSaveButton();
                return;
            }
            if (eSetting == EObnenexSetting.eNSI_CurrentPreset)
            {
                UpdateCurrentPreset();
            }
        }
        #endregion ObnenexSettingsBaseControl_methods

        #region event_handlers

        /// <summary>
        /// The edit is cancelled after renaming through the manager, so the grid never writes the
        /// text into the row itself and the manager stays the only place that changes a preset
        /// name. Listeners get CurrentPreset, which assumes the edited row is the current one. An
        /// edit cancelled with Escape renames nothing.
        /// </summary>
        private void PART_NSUserPrestDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit)
                return;
            TextBox element = e.EditingElement as TextBox;
            ObnenexSettingsUserPresetManager.Instance.RenameCurrentPreset(element.Text);
            e.Cancel = true;
            if(PresetRenamed != null)
            {
                ObnenexSettingsUserPresetManager.PresetEventArgs args = new ObnenexSettingsUserPresetManager.PresetEventArgs();
                args.Preset = ObnenexSettingsUserPresetManager.Instance.CurrentPreset;
                PresetRenamed(this, args);
            }
        }


        /// <summary>
        /// External SelectionChanged listeners run first and can set e.Handled to stop the preset
        /// from being selected in the manager.
        /// </summary>
        private void PART_NSUserPrestDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }

            if (e.Handled)
                return;

            if (e.AddedItems.Count > 0)
            {
                NSPreset selectedPreset = (NSPreset)e.AddedItems[0];
                // Skips SelectPreset when the grid selection comes from UpdateCurrentPreset
                // syncing to the manager, so a programmatic sync does not load the preset again.
                if (selectedPreset != ObnenexSettingsUserPresetManager.Instance.CurrentPreset)
                {
                    LoadPreset(selectedPreset);
                }
                PART_NSDelPreset.IsEnabled = !selectedPreset.IsDefault;
            }
        }

        /// <summary>
        /// Enter normally moves the DataGrid to the next row. Here the cell is restored, an edit is
        /// begun and the row committed, then selection is put back, so Enter renames in place
        /// instead of moving.
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            DataGrid dataGrid = (DataGrid)sender;
            DataGridCellInfo currentCell = dataGrid.CurrentCell;
            // This calls the control's own OnKeyDown, not the grid's; the grid's handling is
            // stopped only by e.Handled.
            base.OnKeyDown(e);

            if (e.Key == Key.Enter)
            {
                dataGrid.CurrentCell = currentCell;
                dataGrid.BeginEdit();
                dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                dataGrid.SelectedItem = currentCell.Item;
                e.Handled = true;
            }
        }

        #endregion event_handlers

        #region functions

        ///
        /// Get the Current Oreset loaded
        /// Returns null if no preset is loaded
        public NSPreset GetCurrentPreset()
        {
            // Reads the manager's state, which can differ from the grid selection until
            // UpdateCurrentPreset runs.
            return ObnenexSettingsUserPresetManager.Instance.CurrentPreset;
        }

        ///
        /// Set the Current Preset to the Values set in GUI
        /// Don't do anything if the selected preset is Default
        public void SaveCurrentPreset()
        {
            // Does nothing if no row is selected.
            NSPreset preset = (NSPreset)PART_NSUserPrestDataGrid.SelectedItem;
            if(preset != null && preset.IsDefault == false)
                SavePreset(preset);
        }

        ///
        /// Reaply the Current User Preset
        /// Usefull after changing a setting to custom in one of the subwindow of the FX
        public void ReloadCurrentPreset()
        {
            //Do not forget that this function deal only with user presets not FX  ones.
            ObnenexSettingsUserPresetManager.Instance.LoadCurrentPreset();
        }

        ///
        /// Saves the given preset and notifies the listeners
        public void SavePreset(NSPreset preset)
        {
            // A null preset is ignored and PresetSaved is not raised.
            if (preset == null)
                return;

            ObnenexSettingsUserPresetManager.Instance.SavePreset(preset);
            if (PresetSaved != null)
            {
                ObnenexSettingsUserPresetManager.PresetEventArgs args = new ObnenexSettingsUserPresetManager.PresetEventArgs();
                args.Preset = preset;
                PresetSaved(this, args);
            }
        }

        ///
        /// Selects the given preset and notifies the listeners
        private void LoadPreset(NSPreset preset)
        {
            ObnenexSettingsUserPresetManager.Instance.SelectPreset(preset);
            if (PresetLoaded != null)
            {
                ObnenexSettingsUserPresetManager.PresetEventArgs args = new ObnenexSettingsUserPresetManager.PresetEventArgs();
                args.Preset = preset;
                PresetLoaded(this, args);
            }
        }

        #endregion functions

        #region functions_UI-methods

        /// <summary>
        /// With no current preset the manager's DefaultPreset is selected instead; with neither,
        /// the selection is cleared and Delete is disabled.
        /// </summary>
        private void UpdateCurrentPreset()
        {
            NSPreset preset = ObnenexSettingsUserPresetManager.Instance.CurrentPreset;
            if (preset == null)
            {
                NSPreset defaultPreset = ObnenexSettingsUserPresetManager.Instance.DefaultPreset;
                if (defaultPreset == null)
                {
                    PART_NSUserPrestDataGrid.SelectedIndex = -1;
                    UpdateDeleteButton(false);
                }
                else
                {
                    if (PART_NSUserPrestDataGrid.SelectedItem != defaultPreset)
                    {
                        PART_NSUserPrestDataGrid.SelectedItem = defaultPreset;
                    }
                    UpdateDeleteButton(!defaultPreset.IsDefault);
                }
            }
            else
            {
                if (PART_NSUserPrestDataGrid.SelectedItem != preset)
                {
                    PART_NSUserPrestDataGrid.SelectedItem = preset;
                }

                UpdateDeleteButton(!preset.IsDefault);
            }

            UpdateSaveButton();
        }

        private void UpdateDeleteButton(Boolean bEnabled)
        {
            PART_NSDelPreset.IsEnabled = bEnabled;
        }

        /// Refactor to simply copy what is in FX properties UI
        private void UpdateSaveButton()
        {
            NSPreset preset = ObnenexSettingsUserPresetManager.Instance.CurrentPreset;
            UseNahimicSettings();
            bool bSaved = false;
            s_NahimicSettings.GetBoolSetting(EObnenexSetting.eNSI_IsPresetModified, out bSaved);
            ReleaseNahimicSettings();
            if (bSaved)
                System.Console.WriteLine("preset is saved");
            // eNSI_IsPresetModified is the preset's saved flag (NSETTING_UseCurrentPresetSaved), so
            // Save is enabled only for a current, non-default preset that is not saved; with no
            // current preset it is always disabled.
            Boolean isSaveButtonEnabled = true;
            if (preset != null)
            {
                isSaveButtonEnabled &= !preset.IsDefault;
                isSaveButtonEnabled &= !bSaved;
            }
            else
            {
                isSaveButtonEnabled = false;
            }
            PART_NSSavePreset.IsEnabled = isSaveButtonEnabled;
        }

        private void SelectCurrentPresetFromSetting()
        {
            NSPreset preset = ObnenexSettingsUserPresetManager.Instance.CurrentPreset;
            if (preset != null)
            {
                PART_NSUserPrestDataGrid.SelectedItem = preset;
            }
            else
            {
                // With no current preset the first row is selected, which in turn selects that
                // preset in the manager through the selection handler.
                PART_NSUserPrestDataGrid.SelectedIndex = 0;
            }
        }
        #endregion functions_UI-methods

        #region functions_xaml-button-handlers
        private void NSSavePreset_Click(object sender, RoutedEventArgs e)
        {
            SaveCurrentPreset();
        }
        /*
         * Import a preset from outside ObnenexSettings directory.
         * Name is kept if possible, but renamed if a preset with the same name is found
         * Presets are imported to the User directory.
         */
        public void ImportNSPresetFromNSX(String nsxFilePath)
        {
            // A name clash is resolved by appending " Imported" and forcing the .nsx extension,
            // again until the name is free, for example "a.nsx" becoming "a Imported.nsx", then
            // "a Imported Imported.nsx".
            String presetDirectory = ObnenexSettingsUserPresetManager.Instance.NSPresetDirectory;
            String fileName = presetDirectory + "/" + Path.GetFileName(nsxFilePath);
            //Rename preset is preset with same name already exists
            while (File.Exists(fileName))
            {
                string presetName = Path.GetFileNameWithoutExtension(fileName);
                presetName += " Imported";
                fileName = presetDirectory + "/" + presetName + ".nsx";
            }
            //Copy files to obnenex directories
            File.Copy(nsxFilePath, fileName);
        }

        /// Imports the chosen .nsx file and reloads the list, keeping the current preset selected
        private void NSImportPreset_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Preset (*.nsx)|*.nsx";
            if (dialog.ShowDialog() == true)
            {
                ImportNSPresetFromNSX(dialog.FileName);
                ObnenexSettingsUserPresetManager.Instance.ResetPresetList();
                UpdateCurrentPreset();
            }
        }

        private void NSDelPreset_Click(object sender, RoutedEventArgs e)
        {
            DeleteCurrentPreset();
        }

        /// Delete current user preset
        private void DeleteCurrentPreset()
        {
            // Throws when no preset is current, since IsDefault is read without a null check.
            NSPreset preset = ObnenexSettingsUserPresetManager.Instance.CurrentPreset;
            if(!preset.IsDefault)
                ObnenexSettingsUserPresetManager.Instance.DeleteCurrentPreset();
        }

        private void NSAddPreset_Click(object sender, RoutedEventArgs e)
        {
            AddNewPreset();
        }
        
        ///
        /// Adds new user preset
        /// All NS Settings are worked the same, updated from Default to the selected values
        private void AddNewPreset()
        {
            ObnenexSettingsUserPresetManager.Instance.AddNewPreset();
        }

        #endregion functions_xaml-button-handlers

        /// <summary>
        /// Template parts replace the named XAML fields only when found, and Click handlers are
        /// attached again here on top of those set in XAML, so a found button can fire its handler
        /// twice.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Button buttonAdd = GetTemplateChild("PART_NSAddPreset") as Button;
            if (buttonAdd != null)
            {
                PART_NSAddPreset = buttonAdd;
                buttonAdd.Click += new RoutedEventHandler(NSAddPreset_Click);
            }

            Button buttonDel = GetTemplateChild("PART_NSDelPreset") as Button;
            if (buttonDel != null)
            {
                PART_NSDelPreset = buttonDel;
                buttonDel.Click += new RoutedEventHandler(NSDelPreset_Click);
            }

            Button buttonSave = GetTemplateChild("PART_NSSavePreset") as Button;
            if (buttonSave != null)
            {
                PART_NSSavePreset = buttonSave;
                buttonSave.Click += new RoutedEventHandler(NSSavePreset_Click);
            }

            Button buttonExport = GetTemplateChild("PART_NSExportPreset") as Button;
            if (buttonExport != null)
            {
                PART_NSExportPreset = buttonExport;
            }

            Button buttonImport = GetTemplateChild("PART_NSImportPreset") as Button;
            if (buttonImport != null)
            {
                PART_NSImportPreset = buttonImport;
            }

            DataGrid dataGrid = GetTemplateChild("PART_NSUserPrestDataGrid") as DataGrid;
            if (dataGrid != null)
            {
                PART_NSUserPrestDataGrid = dataGrid;
            }
        }

        /// <summary>
        /// Default presets cannot be renamed; the edit is cancelled before a text box opens.
        /// </summary>
        private void PART_NSUserPrestDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            NSPreset preset = (NSPreset)PART_NSUserPrestDataGrid.SelectedItem;
            if (preset.IsDefault)
            {
                e.Cancel = true;
            }
        }
        
    }
}
