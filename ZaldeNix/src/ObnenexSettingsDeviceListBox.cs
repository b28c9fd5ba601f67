using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EObnenexSetting = NahimicSettingsIPCLib.ENahimicSetting;
using ObnenexSettingsBaseControl = ZaldeNix.NahimicSettingsBaseControl;
using System.Runtime.InteropServices;

namespace ZaldeNix
{
    ///***************************************************************************
    /// <summary>
    /// Shows the ObnenexSettings devices list
    /// </summary>
    ///***************************************************************************

    [TemplatePart(Name = "PART_NSListBox", Type = typeof(ListBox))]
    public partial class ObnenexSettingsDeviceListBox : ObnenexSettingsBaseControl
    {
        ///
        /// IMPORTANT
        /// this is cleaner but all those controls can share the same ObnenexSettingsDevicesList
        /// as it never changes no matter the Profile Set loaded
        /// so lets just use a static ObnenexSettingsDevicesList s_ObnenexSettingsDevices;
        static private ObnenexSettingsDevicesList s_ObnenexSettingsDevices;
        /// <summary>
        /// Counts loaded controls so the shared device list is dropped when the last one unloads
        /// and rebuilt from COM on the next load.
        /// </summary>
        static private int s_Instances;

        public ObnenexSettingsDeviceListBox() : base()
        {
            InitializeComponent();
        }

        #region event_handlers
        /// <summary>
        /// Fires with a null selection when the list is cleared or deselected; the selected device
        /// then stays as it was.
        /// </summary>
        private void NSListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ObnenexSettingsDevice selectedDevice = (ObnenexSettingsDevice)PART_NSListBox.SelectedItem;
            if (selectedDevice != null)
                s_ObnenexSettingsDevices.SelectObnenexSettingsDevice(selectedDevice.m_iId);
        }
        #endregion event_handlers

        #region overriden_methods
        /// <summary>
        /// A COMException from subscribing or listing devices is only logged; the count is raised
        /// first, as Unloaded lowers it in any case, and the list may be left without items.
        /// </summary>
        private void ObnenexSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloaded clears the list box reference and a reload does not reapply the template.
            if (PART_NSListBox == null)
                PART_NSListBox = (ListBox)FindName("PART_NSListBox");
            try
            {
                s_Instances++;
                SubscribeToNSetting();
                if(s_ObnenexSettingsDevices == null)
                    s_ObnenexSettingsDevices = new ObnenexSettingsDevicesList();
                // Every loaded instance binds the same static list, so it holds the devices
                // reported when the first instance loaded.
                PART_NSListBox.ItemsSource = s_ObnenexSettingsDevices;
                PART_NSListBox.SelectionChanged += new SelectionChangedEventHandler(NSListBox_SelectionChanged);
            }
            catch (COMException ee)
            {
                System.Console.Out.WriteLine("Error ! Not supported settings: " + ee.Message);
            }
        }

        private void ObnenexSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromNSetting();
            s_Instances--;
            // Loaded raised the count even if it failed, so it reaches zero with the last control.
            if (s_Instances == 0 && s_ObnenexSettingsDevices != null)
                s_ObnenexSettingsDevices = null;
            PART_NSListBox.SelectionChanged -= NSListBox_SelectionChanged;
            // The list box reference is cleared; Loaded looks it up again by name.
            PART_NSListBox = null;
        }

        public override void Notify(EObnenexSetting eSetting)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ListBox listBox = GetTemplateChild("PART_NSListBox") as ListBox;
            if (listBox != null)
            {
                PART_NSListBox = listBox;
            }
        }
        #endregion overriden_methods
    }

    ///***************************************************************************
    /// <summary>
    /// Device that stores both the device ID and its name
    /// </summary>
    /// 
    ///***************************************************************************

    public class ObnenexSettingsDevice
    {
        public int m_iId { get; private set; }
        public string m_strCodeName { get; private set; }

        public ObnenexSettingsDevice(int iId, string strCodeName)
        {
            m_iId = iId;
            m_strCodeName = strCodeName;
        }

        //to display name in list box.
        public override string ToString()
        {
            return m_strCodeName;
        }
    }

    ///***************************************************************************
    /// <summary>
    /// List of devices that configures the ObnenexSettings COM object when an item is selected
    /// </summary>
    ///
    ///***************************************************************************

    public class ObnenexSettingsDevicesList : List<ObnenexSettingsDevice>
    {
        /// <summary>Selected deivce for the settings COM object.</summary>
        public ObnenexSettingsDevice m_SelectedObnenexSettingsDevice { get; private set; }

        /// <summary>
        /// Device ids are the positions 0 to count minus one reported by the settings object; a
        /// count of zero gives an empty list.
        /// </summary>
        public ObnenexSettingsDevicesList() : base()
        {
            int iCount = 0;
            ObnenexSettingsBaseControl.s_NahimicSettings.GetObnenexSettingsDeviceCount(out iCount);
            string strCodeName;
            for (int i = 0; i < iCount; i++)
            {
                ObnenexSettingsBaseControl.s_NahimicSettings.GetDeviceCodeName(i, out strCodeName);
                this.Add(new ObnenexSettingsDevice(i, strCodeName));
            }
        }

        public void SelectObnenexSettingsDevice(int iId)
        {
            try
            {
                // The id goes to COM first; if that throws, the stored selection stays unchanged.
                // Find returns null for an id not in the list.
                ObnenexSettingsBaseControl.s_NahimicSettings.SetObnenexDeviceId(iId);
                m_SelectedObnenexSettingsDevice = this.Find((ObnenexSettingsDevice item) => { return item.m_iId == iId; });
            }
            catch (COMException ee)
            {
                System.Console.Out.WriteLine("Error ! Not supported settings: " + ee.Message);
            }
        }
    }
}
