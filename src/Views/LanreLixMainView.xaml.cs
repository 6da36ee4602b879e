using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using TalveTor.CustomControls;
using TalveTor.ViewModels;

using NASCommonResources;


namespace TalveTor.Views
{
  /// <summary>
	/// Interaction logic for LanreLixMainView.xaml
  /// </summary>
	public partial class LanreLixMainView : Window
	{
#region Members
		/// <summary>
		/// Every device change message starts a new dongle scan, whatever wParam holds.
		/// </summary>
		private const int WM_DEVICECHANGE           = 0x0219; // Windows windowing message constant = Changement dans l'état d'un device ou support
		private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004;
    private Grid _headerGrid;
    private ContentControl _contentControl;
    #endregion Members

    public LanreLixMainView(LanreLixMainViewModel viewModel)
		{
			InitializeComponent();
			this.DataContext = viewModel;

      // Add Version to main window Title
      StringBuilder sbTitle = new StringBuilder();
      sbTitle.Append(this.Title);
      sbTitle.AppendFormat(" {0}", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
      
      // Add Calronor theme management  
      if (LanreLixControlsColorSchemeSelector.CurrentColorScheme == LanreLixControlsColorSchemeSelector.EColorSchemes.Mint)
      {
        // The dictionary is merged into application-wide resources, so it affects every window,
        // and each construction of this view adds another copy.
        Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() 
          { Source = new Uri("/NASCommonSysResources;component/SiASCalronorSysResources.xaml", UriKind.Relative) });
      }
      
      // The version is appended to the Title set in XAML.
      this.Title = sbTitle.ToString();

      _contentControl = PART_Content;
      if (null != _contentControl)
      {
        _contentControl.Loaded += Content_Loaded;
      }
    }

    /// <summary>
    /// The header grid comes from the content's visual tree, which exists only once the content has
    /// loaded, so the search waits for Loaded.
    /// </summary>
    private void Content_Loaded(object sender, RoutedEventArgs e)
    {
      // get header grid from content
      _headerGrid = FindElementByName<Grid>(sender as ContentControl, "PART_HeaderGrid");
      if (null != _headerGrid)
      {
        // catch mouse click on grid to deplace window
        _headerGrid.MouseDown += HeaderGrid_MouseDown;
      }
  } //EOM

  #region EventHandling
  /// <summary>
    /// Handle mouse to move window on header grid
    /// </summary>
    private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
      {
        // DragMove throws InvalidOperationException unless the left button is down, which this
        // check ensures.
        this.DragMove();
      }
    }

    /// <summary>
    /// Handles the source initialized event. Adds a hook to catch dongle arrival
    /// </summary>
    private void Window_SourceInitialized(object sender, EventArgs e)
		{
			// Obtain the window handle for the View
			var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
			// Add the event handler hook for the device change event
			source.AddHook(this.WndProc);
		}

		/// <summary>Hook method to handle Window event message WM_DEVICECHANGE</summary>
		/// <param name="hwnd">WIN32API window handle</param>
		/// <param name="msg">Windows event messages (like WM_DEVICECHANGE)</param>
		/// <param name="wParam">Action : Device Arrival (DBT_DEVICEARRIVAL) or Device Removal (DBT_DEVICEREMOVECOMPLETE)</param>
		/// <param name="lParam">Type of device (DBT_DEVTYP_DEVICEINTERFACE or DBT_DEVTYP_HANDLE)</param>
		/// <param name="handled">handled</param>
		/// <returns></returns>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
		{
			if (msg == WM_DEVICECHANGE)
			{
				LanreLixDongleDetectionManager.Instance.isCheckDonglesInProgress = true;
        LanreLixDongleDetectionManager.Instance.DongleMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_MsgCheckDonglesInProgress);
        LanreLixDongleDetectionManager.Instance.StartDongleDetection(true);
      }
			// handled is left false and zero is returned, so WPF and other hooks still process the
			// message.
			return IntPtr.Zero;
		} //EOM WndProc

    /// <summary>
    /// Asks for confirmation before closing while a license key is entered
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // pop-up to hinder user to close window everytime
      LanreLixMainViewModel viewmodel = this.DataContext as LanreLixMainViewModel;
      if (null != viewmodel)
      {
        // The prompt appears only while a key is entered. Otherwise the window closes without
        // asking and the handlers stay attached.
        if (viewmodel.HasTextLicensekeyActivate)
        {
          if (MessageBox.Show(Application.Current.FindResource("IDS_Activation_MsgCloseApp").ToString(), Application.Current.FindResource("IDS_Activation_CaptionMsgCloseApp").ToString(), MessageBoxButton.YesNo) == MessageBoxResult.No)
          {
            e.Cancel = true;
            return;
          }
          else
          {
            // Unregister event handler
            _contentControl.Loaded -= Content_Loaded;
            if (null != _headerGrid)
            {
              _headerGrid.MouseDown -= HeaderGrid_MouseDown;
            }
          }
        }
      }
    }
    #endregion EventHandling


    #region Helpers
    // ------------------------------------------------------------
		/// <summary>
		/// Find WPF child by name
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="element">tree root</param>
		/// <param name="sChildName">child name</param>
		/// <returns></returns>
		private T FindElementByName<T>(FrameworkElement element, string sChildName) where T : FrameworkElement
    {
      // Depth-first search that returns the first match in visual-tree order, or null if none is
      // found. A child with the right name but the wrong type is skipped, and its descendants are
      // still searched.
      T childElement = null;

      var nChildCount = VisualTreeHelper.GetChildrenCount(element);
      for (int i = 0; i < nChildCount; i++)
      {
        FrameworkElement child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;

        if (null != child)
        {
          if (child is T && child.Name.Equals(sChildName))
          {
            childElement = (T)child;
            break;
          }

          // recursive
          childElement = FindElementByName<T>(child, sChildName);
          if (null != childElement)
          {
            break;
          }
        }
      }

      return childElement;
    } //EOM FindElementByName
    #endregion helpers
  } // EOM Class LanreLixMainView
}
