/*
 * Handles the main window's save-configuration action, the preview slider and preview playback
 * timer, the collection context menu with the trim editor, the video output device menu, and a
 * reflection-based comparison of two objects. Saving builds a new XML document from the buttons,
 * panel placement, file panels and settings, then compares it with the loaded one to decide
 * whether to save or ask. Slider moves only start the dt_Slider timer, and its tick seeks Movie
 * and draws the frame. Choosing a device in the menu releases the old device, enumerates devices
 * again and initialises the new one before output preview restarts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using MovieListLibraryLib;
using EvveVex;
using SLGPISERVERDLib;
using SLTitleHelperLib;
using SLRegServiceLib;
using FDExtSrvdLib;
using MivaRia;
using MivaRia.CustomGrid;

namespace FDToolkit
{
	public partial class MainWindow : Window
	{
		#region Lang
		private static TransString ts_Configurationchanged ;
		private static TransString ts_Saveconfigurationchanges ;
		private static TransString ts_Deletestring ;
		private static TransString ts_CantRunTrimEditor ;
		private static TransString ts_Warning ;
		private static TransString ts_ClearallcollectionAreYousure ;
		private static TransString ts_Refreshlist ;
		private static TransString ts_Allfiles ;
		private static TransString ts_Allsupportedimages ;
		private static TransString ts_Allsupportedvideoformats ;
		private static TransString ts_Allsupportedtypes ;
		private static TransString ts_Confirmpaneldeleting ;
		private static TransString ts_DoYoureallywanttodelete ;
		
		private const int DEFAULT_ButtonsPerChain = 4;
		private const int DEFAULT_ButtonsChainsCount = 3;
		#endregion

		#region Fields
		#region Window & Panels

		public clViewPanels ViewPanels ;

		private static TransString ts_collection ;
		private static TransString ts_directorywindow ;
		private static TransString sMenuItem_AnotherName ;
		private static TransString sMenuItem_EnterName ;
		private static TransString ts_Collections ;
		private static TransString ts_Directorypanels ;
		private static TransString ts_Nocollections ;
		private static TransString ts_Dirpanelsisnotdefined ;
		private static TransString ts_Newcollection ;
		private static TransString ts_Newdirectorywindow ;
		private static TransString ts_Switchtopanel ;
		private static TransString ts_Rename ;
		private static TransString ts_Delete ;
		private static TransString ts_Changedirectory ;
		private static TransString ts_Enterthenameofnewcollection ;
		private static TransString ts_Nameofnewdirectorywindow ;
		private static TransString ts_Selectafolder ;
		private static TransString ts_Entercollectionname ;
		private static TransString ts_Enterthepathtoadirectory ;
		private static TransString ts_Videofiles ;

		public List<ucCustomButton.stLayerDefinition> ButtonLayers ;

		#region Skin-ui
		private static TransString ts_DefaultSkin ;
		public static string  sDefaultSkin ;
		#endregion

		#region Skin-lib
		private static TransString ts_Wrongformatofskinfile ;
		private static TransString ts_Layerisnotdefined ;
		private static TransString ts_Layerfileisnotfound ;
		private static TransString ts_Backgroundtilefileisnotfound ;
		private static TransString ts_Colorformatnotsupported ;
		private static TransString ts_Skinloaderror ;    
		#endregion

		public bool bFirstRun ;
		
		#region Sort menu

		#endregion
		#endregion
		#region Debug settings
		public static bool DoNotSave ;

		public static DbgType DefaultDebugTypes ;
	
	#endregion
	#region Setting up windows
	static WindowTypeInfo.Flags TypeFlags ;
	static WindowSaveInfo SaveInfo ;
	static ViewSaveInfo v1  ;
	static ViewSaveInfo v2  ;
	static ViewSaveInfo v3  ;
	static ViewSaveInfo v4  ;
	static ViewSaveInfo v5  ;
	#endregion
	#region Player handling
	/// <summary>
	/// Seeked by the slider tick and checked by StopVideoTimer, which compares its current shot
	/// with the duration in shots.
	/// </summary>
	public clMovieFile Movie;

	/// <summary>
	/// Holds the device list, the current device and the dt_PreviewOutput timer that the device
	/// menu code stops and starts.
	/// </summary>
	public clPlaybackLib Playback;

	private static TransString ts_videoformats ;

	private static TransString ts_images ;

	private static DefaultTraceListener DefTrace = new DefaultTraceListener();
		#endregion
		#endregion
		#region Properties and Methods
	private double si_DefaultHeight ;

	public SLGPILibrary GPILibrary ;

	static int ArrPos ;
	static TransString ts_Buttons ;
	static TransString ts_Preview ;
	static TransString ts_Outputsignal ;
	static TransString ts_Loading ;
	public static string SessionName ;
	public string [] CommandLineArgs ;
	/// <summary>
	/// The device-menu code reads VideoOutDevices both through w_Main.Playback and through this
	/// instance's Playback.
	/// </summary>
	public static MainWindow w_Main ;
	public clButtonsCollection ButtonsCollection ;
	private bool m_IsDragging ;
	private double m_MouseDragPosX ;
	private double m_MouseDragPosY ;
	private double _m_BtnPanelWidth ;
	private double _m_BtnPanelHeight ;
	public bool m_WidthAndHeightFixed ;

		static TransString ts_Wrongdatainconfigurationfile ;
		static TransString ts_Wrongformatofconfigurationfile ;
		static TransString ts_Configurationfilenotfound ;
		static TransString ts_Errorreadingconfiguration ;

		public static TransString ts_OutOfMemory;

		private static TransString ts_Take;

		private static TransString ts_Autotake ;

		private static TransString ts_Makebuttonactive ;

		private static TransString ts_Makebuttoninactive ;

		#region Logging

		private static FileInfo LogFile ;

		private static StreamWriter LogWrite ;

		private static bool LoggingUnavailable ;
		#endregion

		#endregion
		#region Misc

		static TransString ts_Image ;

		public static TransString ts_Mb ;
		public static TransString ts_Kb ;
		#endregion
		#region Terminology
		private static TransString ts_CollectionColCaptions ;
		private static TransString ts_FileListColCaptions ;
		private static TransString ts_CannotInitVideodevice ;
		private static TransString ts_BecauseItNotDefined ;
		private static TransString ts_BecauseItHasNoLicense ;
		private static TransString ts_Cannotopenfile ;
		private static TransString ts_Hasnoavailablevideolines ;
		private static TransString ts_Device ;
		private static TransString ts_hasnolicenseforFDMixerapplication ;
		private static TransString ts_SourceFileNotDefined ;
		private static TransString ts_Error_LineInit ;

		private static TransString ts_Multichannel_Videomixer ;

		private static TransString ts_Aboutprogram ;

		private static TransString ts_Version ;

		private static TransString ts_Allrightsreserved ;
		#endregion

		#region Window event handlers
		#region MenuItems
		/// <summary>
		/// AnswerAboutSaveConfigIsReceived is set to true when the configuration was saved or
		/// nothing changed, to false while the Yes/No dialog waits, and to null once the user has
		/// answered, just before Close is called.
		/// </summary>
		private void mi_SaveConfig_Click(object sender, RoutedEventArgs e)
		{
			// The document is cleared so that it is rebuilt from the current buttons, panel
			// placement, file panels and settings; only buttons with an AffectedButton are
			// written.
			ButtonsCollection.xdoc = null;
			foreach ( clButtonProperty bttpo in ButtonsCollection.ButtonProperties )
				if ( bttpo.AffectedButton != null )
					ButtonsCollection.AddButtonToXML(bttpo );
			ButtonsCollection.AddPanelPlacementToXML();
			ButtonsCollection.AddFilePanelsToXML();
			ButtonsCollection.AddSettingsToXML();

			// Both documents are compared as strings with formatting disabled, so differences in
			// indentation alone do not count as a change.
			var xmlHasChanged = ButtonsCollection.LoadedConfFile.ToString(SaveOptions.DisableFormatting) != ButtonsCollection.xdoc.ToString(SaveOptions.DisableFormatting);

			// Auto-save or an explicit menu click saves even when nothing changed; other callers
			// only save after asking, and only when the XML differs.
			if ( w_CommonSettings.cb_AutoSave.IsChecked.Value || sender is MenuItem )
			{
				ButtonsCollection.SaveXML();
				ButtonsCollection.LoadedConfFile = ButtonsCollection.xdoc;
				this.AnswerAboutSaveConfigIsReceived = true;
			}
			else if ( xmlHasChanged )
			{
				DialogBox db = new DialogBox(ts_Configurationchanged.Translation
										   , ts_Saveconfigurationchanges.Translation
										   , this);
				db.Buttons = MessageBoxButton.YesNo;
				db.OK_Pressed = () =>
				{
					ButtonsCollection.SaveXML();
					this.AnswerAboutSaveConfigIsReceived = null;
					this.Close();
				};
				db.Cancel_Pressed = () =>
				{
					this.AnswerAboutSaveConfigIsReceived = null;
					this.Close();
				};
				this.AnswerAboutSaveConfigIsReceived = false;
				db.Topmost = true;
				db.ShowInTaskbar = true;
				db.ShowActivated = true;
				// The dialog is queued on the dispatcher, so this handler returns first with the
				// answer still pending (false); either button then closes the window.
				Application.Current.Dispatcher.BeginInvoke((Action)delegate
				{
					db.ShowDialog();
				});
			}
			else
				this.AnswerAboutSaveConfigIsReceived = true;
		}
		#endregion
		#region Slider & Preview

		/// <summary>
		/// AllowSliderSet stops this handler from acting on the Value change it makes itself while
		/// rounding.
		/// </summary>
		private void Slider_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if ( !AllowSliderSet )
				return;

			// защита от посегментного срабатывания, если тащить мышью. Округляем скачок до целой доли
			var diff = e.OldValue - e.NewValue;
			// A move smaller than one step is widened to a whole step in the same direction, e.g.
			// old 10, new 10.4 gives diff -0.4, so Value becomes 11; old 10, new 9.7 gives 9.
			if ( Math.Abs(diff) < 1)
			{
				diff = diff > 0 ? -1 : 1;
				AllowSliderSet = false;
				sld_PreviewSlider.Value = Math.Round(e.OldValue + diff);
				AllowSliderSet = true;
			}

			Trace(DbgType.AppOperation, "Слайдер: новое значение {0}", 1, sld_PreviewSlider.Value);
			// A non-null Tag suppresses the seek for exactly one change, because Tag is cleared
			// right after; otherwise the seek is deferred to the timer tick.
			if ( sld_PreviewSlider.Tag == null )
			{
				// Removing the handler before adding it keeps it attached only once however often
				// the slider moves.
				dt_Slider.Tick -= dt_Slider_Tick;
				dt_Slider.Tick += dt_Slider_Tick;
				dt_Slider.Start();
			}
			sld_PreviewSlider.Tag = null;
		}

		/// <summary>
		/// Runs once per start because it stops its own timer. Marks come from the button's
		/// clButtonProperty or from the collection row, whichever the preview object is.
		/// </summary>
		private void dt_Slider_Tick(object sender, EventArgs e)
		{
			dt_Slider.Stop();
			clFileMarks fileMarks = null;
			clButtonProperty bp;
			var CurPlayingButton = CurPreviewObject as Button;
			if ( CurPlayingButton != null )
			{
				bp = CurPlayingButton.Tag as clButtonProperty;
				fileMarks = bp.Marks ;
			}
			var CurPlayingRow = CurPreviewObject as stRow;
			if ( CurPlayingRow != null )
			{
				var row = CurPlayingRow.Tag as clRowOfCollection;
				if ( row != null )
					fileMarks = row.Marks ;
			}
			if ( dt_PreviewFile.IsEnabled )
				ucss_PlayPause.Figure = ucServerStatus.FigureType.Wait;
			else
				ucss_PlayPause.Figure = ucServerStatus.FigureType.Play;
			// The shot index is relative to the slider's Minimum, e.g. Minimum 100 and Value 130
			// seek shot 30, passed together with the file's marks.
			Movie.GoToShotNumber((int)sld_PreviewSlider.Value - (int)sld_PreviewSlider.Minimum
								, fileMarks);
			var b = Movie.GetCurShot();
			// The frame is drawn only when GetCurShot reports success.
			if ( b )
				DrawPreviewFrame(this.img_PreviewFile,  Movie.m_IBitmapSection.IBitmap, Movie.movie.CurrentShot, true);
		}



		#endregion
		#region video preview controls
		

		/// <summary>
		/// Toggles playback; a Repeat figure means the last run stopped at the final shot, so
		/// VideoReaction is called on the current preview object with true before the timer
		/// restarts.
		/// </summary>
		private void b_PreviewPlay_Click_1(object sender, RoutedEventArgs e)
		{
			if ( dt_PreviewFile.IsEnabled )
			{
				StopVideoTimer();
			}
			else
			{
				if ( ucss_PlayPause.Figure == ucServerStatus.FigureType.Repeat )
					VideoReaction(CurPreviewObject, true);
				StartVideoTimer();
			}
		}

		private void StartVideoTimer()
		{
			dt_PreviewFile.Interval = TimeSpan.FromMilliseconds(10);
			
			// Resets the last-shot time to DateTime's default value before the 10 ms timer starts.
			dtmLastShot = new DateTime() ;
			dt_PreviewFile.Start();
			ucss_PlayPause.Figure = ucServerStatus.FigureType.Wait;
		}

		private void StopVideoTimer()
		{
			dt_PreviewFile.Stop();
			// With no movie loaded the figure is left as it was; otherwise it shows Repeat at the
			// final shot and Play elsewhere.
			if ( Movie.movie != null )
				if ( Movie.movie.CurrentShot == Movie.m_Movie_Info._durationShots )
					ucss_PlayPause.Figure = ucServerStatus.FigureType.Repeat;
				else
					ucss_PlayPause.Figure = ucServerStatus.FigureType.Play;
		}

		#endregion
		#region Collection context menu

		private void tvi_ContextMenu_Opened_1(object sender, RoutedEventArgs e)
		{
			Trace(DbgType.AppOperation, "tvi_ContextMenu_Opened_1", 1);
			// Directory panels get no collection menu: it is closed and the event marked handled.
			if ( ViewPanels.CurrentPG.PanType == PanelType.Directory )
			{
				tvi_ContextMenu.IsOpen = false;
				e.Handled = true;
			}
			else
			{
				// Menu items are taken by position: index 0 removes a file and index 2 clears
				// everything.
				var miRemoveFile = tvi_ContextMenu.Items[0] as MenuItem;
				var miClearAll = tvi_ContextMenu.Items[2] as MenuItem;
				mi_TrimEditor.IsEnabled = miRemoveFile.IsEnabled = false;
				// The header is reset to the base text on each opening, so the file name appended
				// below does not pile up.
				miRemoveFile.Header = ts_Deletestring;
				miClearAll.IsEnabled =  ( ViewPanels.CurrentPG.CG.Rows.Count == 0 )  ? false : true ;
				// Only the row under the mouse enables removal and the trim editor; its data is
				// stored in mi_TrimEditor.Tag for mi_TrimEditor_Click.
				foreach ( stRow row in ViewPanels.CurrentPG.CG.Rows )
				{
					if ( row.IsMouseOver )
					{
						mi_TrimEditor.IsEnabled = miRemoveFile.IsEnabled = true;
						var rowData = row.Tag as clRowOfCollection;
						mi_TrimEditor.Tag = rowData ;
						miRemoveFile.Header += " " + new FileInfo(rowData.sFullName).Name ;
						Trace(DbgType.AppOperation, "tvi_ContextMenu_Opened_1: row.sFullName", 1, rowData.sFullName);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Edits the In/Out marks by ref, either of the button the menu was opened on or of the row
		/// saved when the collection menu opened.
		/// </summary>
		private void mi_TrimEditor_Click(object sender, RoutedEventArgs e)
		{
			bool bNotShownYet = false;
			try
			{
				var trimEdit = new SLTrimEditorLib.SLTrimEditorAdapterClass();
				// LCID 127 is the invariant culture, for which no language is passed to the
				// editor.
				if ( System.Globalization.CultureInfo.CurrentCulture.LCID != 127 )
					trimEdit.SetLanguage(System.Globalization.CultureInfo.CurrentCulture.LCID);
				// Only failures before this point, while creating the editor or setting its
				// language, show a message box; later failures are only traced.
				bNotShownYet = true;
				var btn = ( ( sender as System.Windows.Controls.MenuItem ).Parent as System.Windows.Controls.ContextMenu ).PlacementTarget as System.Windows.Controls.Button;
				if ( btn != null )
				{
					var bp = btn.Tag as clButtonProperty;
					trimEdit.ShowTrimEditor(SLTrimEditorLib.SLTEFileType.TE_FileType_Video
													, this.windowHwnd.Handle.ToInt32()
													, bp.FileName
													, ref bp.Marks.In
													, ref bp.Marks.Out);
					// Assigns Name to itself so that its setter runs again after the marks
					// changed.
					bp.Name = bp.Name;
				}
				else
				{
					var row = mi_TrimEditor.Tag as clRowOfCollection;
					trimEdit.ShowTrimEditor(SLTrimEditorLib.SLTEFileType.TE_FileType_Video
													, this.windowHwnd.Handle.ToInt32()
													, row.sFullName
													, ref row.Marks.In
													, ref row.Marks.Out);
					// The row is marked as lacking info and the collection view updated so the new
					// marks are read again.
					row.IsGotInfo = false;
					StartUpdatingCollectionView(null, -1);
				}
			}
			catch ( Exception exc )
			{
				if ( !bNotShownYet )
					MessageBox.Show(ts_CantRunTrimEditor + " (" + exc.Message + ")");
				Trace(DbgType.Exception, "mi_TrimEditor_Click ", 1, exc.Message);
			}
		}
		private void MenuItem_Click_5(object sender, RoutedEventArgs e)
		{
			// The menu sits in a Popup whose target is a Grid; its Tag holds a Point whose Y is
			// the line to delete, and a null Tag does nothing.
			Grid ContextOnMe = ( ( ( sender as MenuItem ).Parent as System.Windows.Controls.ContextMenu ).Parent as Popup ).PlacementTarget as Grid ;
			if ( ContextOnMe.Tag == null )
				return;
			int line2Remove = (int)( (Point)ContextOnMe.Tag).Y;
			ViewPanels.CurrentPG.CG.DelLine(line2Remove);
		}
		private void mi_ClearCollection_Click(object sender, RoutedEventArgs e)
		{
			var db = new DialogBox(ts_Warning, ts_ClearallcollectionAreYousure, null);
			db.Owner = this;
			// The Clear method group binds the grid that is current now, so Yes clears that grid
			// even if the panel changes before the answer.
			db.OK_Pressed = ViewPanels.CurrentPG.CG.Clear;
			Application.Current.Dispatcher.BeginInvoke((Action)delegate
			{
				db.ShowDialog();
			});
		}
		#endregion
		#region VideoDeviceEnumeration
		/// <summary>
		/// Builds the device menu on demand: a UI call returns when items already exist, while a
		/// null sender (from mi_Click) forces a rebuild. Devices are enumerated only when the list
		/// is empty.
		/// </summary>
		public void MenuItem_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
		{
			if ( mi_VideoDevices.Items.Count != 0 && sender != null)
				return;
			if (w_Main.Playback.VideoOutDevices.Count == 0)
				Playback.FindDevices();
			mi_VideoDevices.Items.Clear();
			bool FirstIsAlwaysSoftware = false;
			foreach ( var dev in Playback.VideoOutDevices )
			{
				if (!dev.IsValid)
				{
				}
				else
				{
					// A separator goes between a software device and a following non-software one,
					// e.g. Soft, HW1, HW2 gives Soft, separator, HW1, HW2; the flag tracks the
					// last valid device added and invalid devices are skipped.
					if ( FirstIsAlwaysSoftware && !dev.IsSoftwareDevice && Playback.VideoOutDevices.IndexOf(dev) > 0 )
					{
						var separator = new Separator();
						mi_VideoDevices.Items.Add(separator);
					}
					FirstIsAlwaysSoftware = dev.IsSoftwareDevice;
					var miDev = new System.Windows.Controls.MenuItem();
					miDev.Header =dev.DeviceName;
					miDev.Tag = dev;
					miDev.IsCheckable = true;
					mi_VideoDevices.Items.Add(miDev);
					if ( Playback.CurrentVideoDevice != null )
						if ( Playback.CurrentVideoDevice.DeviceName == dev.DeviceName )
							miDev.IsChecked = true;
					miDev.AddHandler(System.Windows.Controls.MenuItem.CheckedEvent, new RoutedEventHandler(mi_VideoDeviceChanged_Checked));
				}
			}
			// The refresh item is always appended last.
			var mi = new System.Windows.Controls.MenuItem();
			mi.Trans().Title = ts_Refreshlist;
			mi.Click += new RoutedEventHandler(mi_Click);
			mi_VideoDevices.Items.Add(mi);
		}

		/// <summary>
		/// Clears the device list so that the rebuild enumerates again. With more than two items,
		/// checking the first one raises Checked and selects that device; the timer restart runs
		/// whether or not that happens.
		/// </summary>
		private void mi_Click(object sender, RoutedEventArgs e)
		{
			Playback.dt_PreviewOutput.Stop();
			w_Main.Playback.VideoOutDevices.Clear();
			MenuItem_PreviewMouseDown_1(null, null);
			if ( mi_VideoDevices.Items.Count > 2 )
				(mi_VideoDevices.Items[0] as System.Windows.Controls.MenuItem).IsChecked = true;
				Playback.dt_PreviewOutput.Start();
		}
		
		/// <summary>
		/// Selection flow: stop output preview, release the device, take the item's device, uncheck
		/// the others, free devices, enumerate again, retitle the preview view, reset the video
		/// state and initialise the device.
		/// </summary>
		public void mi_VideoDeviceChanged_Checked(object sender, RoutedEventArgs e)
		{
			ShownMessages.Clear();
			Playback.dt_PreviewOutput.Stop();

			Playback.UnlockVideoDevice(null);

			Playback.CurrentVideoDevice = (sender as System.Windows.Controls.MenuItem).Tag as stVideoDevice;
			
			foreach ( var item in mi_VideoDevices.Items )
			{
				var mi = item as System.Windows.Controls.MenuItem;
				if ( mi == null )
					continue;
				// Unchecking raises Unchecked rather than Checked, so this loop does not call the
				// handler again.
				if ( mi.IsChecked )
					if ( mi != sender )
						mi.IsChecked = false;
			}
			Playback.FreeAnyDevices();

			w_Main.Playback.VideoOutDevices.Clear();
			Playback.FindDevices();
			
			// Only the first main-window view whose settings string is the preview-output panel
			// gets the device name as its title.
			foreach ( ViewSaveInfo svi in AppViews.Instance.Saves )
			{
				if ( !svi.WindowInfo.MainWindow )
					continue;
				if ( svi.SettingsStr != awPanels.awPreviewOut.ToString() )
					continue;
				svi.SetTitle(Playback.CurrentVideoDevice.DeviceName);
				break;
			}
			
			Playback.PreparedVideo = Playback.LastShownVideo = VideoTypes.Prepared_Clear;

			CurPlayingObject = null;
			CurPreviewObject = null;
			// If initialisation fails the item is unchecked again, leaving no device item checked.
			if ( CheckAndInitCurVideoDevice(true, false, true) )
			{
				tbl_DeviceName.Text = Playback.CurrentVideoDevice.DeviceName;
				Playback.StartOutputPreview();
			}
			else
			{
				( sender as System.Windows.Controls.MenuItem ).IsChecked = false;
			}
		}
		#endregion
		#endregion
		


		#region Collection panels handling
		
		/// <summary>
		/// Вернуть список несовпадающих свойств у объектов одного типа o1 и o2.
		/// </summary>
		public List<stDiffProperty> GetDifferentProperties(object o1, object o2)
		{
			// Returns null when the types differ. Otherwise it walks the type's public fields and
			// properties and lists those whose values differ.
			var o1Type = o1.GetType();
			var o2Type = o2.GetType();
			if ( o1Type != o2Type )
				return null;
			var oProperties = o1Type.GetMembers();
			var l = new List<stDiffProperty>();
			foreach ( var property in oProperties )
			{
				if ( property.MemberType != System.Reflection.MemberTypes.Field && property.MemberType != System.Reflection.MemberTypes.Property  )
					continue;
				var stDP = new stDiffProperty();
				stDP.Name = property.Name ;
				if ( property.MemberType == System.Reflection.MemberTypes.Property )
				{
					stDP.Val1 = o1Type.GetProperty(property.Name).GetGetMethod().Invoke(o1, null);
					stDP.Val2 = o2Type.GetProperty(property.Name).GetGetMethod().Invoke(o2, null);
				}
				if ( property.MemberType == System.Reflection.MemberTypes.Field )
				{
					stDP.Val1 = o1Type.GetField(property.Name).GetValue(o1);
					stDP.Val2 = o2Type.GetField(property.Name).GetValue(o2);
				}
				try
				{
					// Values are compared by hash code, e.g. 3 and 5 are listed; values with equal
					// hashes are not, and a null on either side throws here and is skipped.
					if ( stDP.Val1.GetHashCode() != stDP.Val2.GetHashCode() )
						l.Add(stDP);
				}
				catch
				{
				}
			}
			return l;
		}
		#endregion
		
	}
}
