/*
 * Shows a startup window that lists the attached screens and, for the chosen screen, every display
 * mode that EnumDisplaySettings reports for it. Picking a screen rebuilds the resolution list and
 * preselects 1920x1080 at 60 Hz when that mode is present. The start button closes the window and
 * sets ShouldStart for the caller to read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Underworld
{
	/// <summary>
	/// Interaction logic for Launcher.xaml
	/// </summary>
	public partial class Launcher : System.Windows.Window
	{
	    /// <summary>
	    /// The sequential layout mirrors the Win32 DEVMODE structure field by field, so
	    /// EnumDisplaySettings can fill it in place. The two name strings are marshalled inline as
	    /// fixed 32-character buffers.
	    /// </summary>
	    [StructLayout(LayoutKind.Sequential)]
        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 0x20;
            private const int CCHFORMNAME = 0x20;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public ScreenOrientation dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod; 
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [DllImport("user32.dll", EntryPoint = "EnumDisplaySettings")]
        public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);
        const int ENUM_CURRENT_SETTINGS = -1;
        const int ENUM_REGISTRY_SETTINGS = -2;

        /// <summary>
        /// Registered as a dependency property, so replacing the whole collection notifies any
        /// binding on it.
        /// </summary>
        public static System.Windows.DependencyProperty ScreenResolutionListProperty =     System.Windows.DependencyProperty.Register("ScreenResolutionList", typeof (ObservableCollection<ScreenResolutionData>), typeof(Launcher));

        public ObservableCollection<ScreenResolutionData> ScreenResolutionList
        {
            get {return (ObservableCollection<ScreenResolutionData>)GetValue(ScreenResolutionListProperty); }
            set {SetValue(ScreenResolutionListProperty, value); }
        }

        public ScreenResolutionData SelectedScreenResolution
        {
            // Reads by the resolution combo box's index. That index lines up with the list because
            // each entry was added in mode order starting at 0.
            get { return ScreenResolutionList[ResolutionList.SelectedIndex]; }
        }
        
        public Launcher()
		{
			this.InitializeComponent();

		    int index = 0;
            // Falls back to the first screen when none reports itself as primary.
            int foundIndex = index;

            // Add list of screens found
		    foreach (var screen in Screen.AllScreens)
		    {
                if (screen.Primary)
		        {
                    foundIndex = index;
		        }
		        ScreenList.Items.Add(new ComboBoxItem() { Content = screen.DeviceName });
                index++;
		    }

            // The handler is attached before the index is set, so selecting the screen also fills
            // the resolution list.
            ScreenList.SelectionChanged += ScreenListOnSelectionChanged;
            ScreenList.SelectedIndex = foundIndex;
		    
		}

        private void ScreenListOnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            if (ScreenList.SelectedItem == null)
                return;

            var devMode = new DEVMODE();
            var mode = 0;

            var list = new List<ScreenResolutionData>();
            var item = (ComboBoxItem)ScreenList.SelectedItem;

            int foundIndex = 0;

            // Mode numbers start at 0 and rise until the call returns false, so the list holds
            // every mode in the order reported.
            for (var device = (string)item.Content; EnumDisplaySettings(device, mode, ref devMode); mode++)
            {
                // When several modes match, the last one wins; with no match the first mode stays
                // selected. Because mode equals the list index, foundIndex can serve directly as
                // the combo box index.
                if (devMode.dmPelsWidth == 1920 && devMode.dmPelsHeight == 1080 && devMode.dmDisplayFrequency == 60)
                {
                    foundIndex = mode;
                }

                list.Add(new ScreenResolutionData()
                {
                    Key = mode,
                    Display = device,
                    Width = devMode.dmPelsWidth,
                    Height = devMode.dmPelsHeight,
                    Frequency = devMode.dmDisplayFrequency
                });
            }

            ScreenResolutionList = new ObservableCollection<ScreenResolutionData>(list);
            ResolutionList.SelectedIndex = foundIndex;
        }

        public bool ShouldStart { get; private set; }

        private void StartClicked(object sender, RoutedEventArgs e)
        {
            Close();
            // Stays false if the window is closed any other way.
            ShouldStart = true;
        }
	}

    public class ScreenResolutionData
    {
        public int Key;
        public string Display;
        public int Width;
        public int Height;
        public int Frequency;

        public string Value
        {
            // For example, 1920, 1080 and 60 give "1920x1080 - 60 Hertz".
            get { return Width + "x" + Height + " - " + Frequency + " Hertz"; }
        }

    }
}
