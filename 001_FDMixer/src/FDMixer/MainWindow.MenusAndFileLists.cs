/*
 * Builds the Windows menu, which lists collection and directory panels with per-panel submenus,
 * and runs the dialogs that create new collections and directory file lists. FillWindowsMenu
 * clears the menu, drops closed panels through ViewPanels, appends the entries for each panel
 * type, then adds the two "new" items. It runs again when the menu opens without a child submenu
 * open, and after a panel is deleted. A directory panel is created before its dialog is shown and
 * is discarded on cancel or when no usable directory is entered. The same part of MainWindow also
 * places the sound indicator in its parent grid and fills the Skins menu from *.skin files beside
 * the main assembly.
 */
namespace FDMixer
{
	using global::FDMixer;
	using MivaRia;
	using EvveVex;
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;
	using Brushes = System.Windows.Media.Brushes;
	using System.Windows.Media.Animation;
	using System.Windows.Threading;

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Places the sound indicator in a cell of its parent grid and sizes the grid's outer rows
		/// and columns to match. With AlreadyLocated true, its current cell is kept and only the
		/// sizes and rotation are applied again.
		/// </summary>
		private void ChangeSILocation(MivaRia.SoundIndicator si = null, bool AlreadyLocated = false)
		{
			try {
				FuncTrace(true);
				if ( si == null ) {
					si = w_si_ControlWindow.si_Worked;
				}

				Grid Container = si.Parent as Grid;
				// Does nothing when the indicator is not hosted directly in a Grid.
				if( si == null || Container == null ) {
					return;
				}
				ComboBoxItem cbi;
				Point location;
				// The location is either the Point stored in the selected position item's Tag or
				// the current cell shifted by one, so column 2, row 1 gives (1,0).
				if ( !AlreadyLocated ) {
					cbi = w_si_ControlWindow.cb_WinPosition.SelectedItem as ComboBoxItem;
					if ( cbi == null ) {
						return;
					}
					location = (Point)cbi.Tag;
				}
				else {
					location = new Point(  Grid.GetColumn( si ) - 1, Grid.GetRow( si ) - 1 );
				}
				si.Margin = new Thickness( 5 );

				// Runs for i = 0 and i = 2 only, the outer row and column on each side. The one
				// the indicator sits in gets 60 and the others 0. For location (1,0), column 2
				// gets width 60; for (0,1), row 2 gets height 60. Column widths are only widened
				// when Y is 0.
				for ( int i = 0; i < 3; i += 2 ) {
					GridLength wLen, hLen;
					GridLength wLenProlongation = new GridLength( 60 );
					GridLength hLenProlongation = new GridLength( 0 );

					wLen = location.X + 1 == i && location.Y == 0 ? wLenProlongation : hLenProlongation;
					hLen = location.Y + 1 == i ? wLenProlongation : hLenProlongation;
					Container.ColumnDefinitions[i].Width = wLen;
					Container.RowDefinitions[i].Height = hLen;
				}

				// Y of 0 is the middle row, where the indicator goes in column X+1 rotated to 270
				// degrees. Any other Y puts it in column 1, unrotated, in row Y+1.
				if ( location.Y == 0 ) {
					if ( !AlreadyLocated ) {
						Grid.SetColumn( si, (int)location.X + 1 );
					}
					si.RotateToAngle = SoundIndicator.RightAngles.Angle270;
				}
				else {
					if ( !AlreadyLocated ) {
						Grid.SetColumn( si, 1 );
					}
					si.RotateToAngle = SoundIndicator.RightAngles.Angle0;
				}

				if ( !AlreadyLocated ) {
					Grid.SetRow( si, (int)location.Y + 1 );
				}
			}
			catch ( Exception e ) {
				// Errors are logged and swallowed, so a failed move leaves the layout partly
				// updated.
				Trace( DbgT.Exception, "NEW EXCEPTION:" + e.Message );
			}
			finally {
				FuncTrace( false );
			}
		}

		/// <summary>
		/// Builds one five-column row: the name text block in column 0, a 15-pixel spacer in column
		/// 1, the name box in column 2, the OK or "..." button in column 3 and the delete button in
		/// column 4. The name box is hidden unless panType is Collection.
		/// </summary>
		private System.Windows.Controls.Grid AddGridToWindowsMenu(string sItemName,
			string sValue,
			MainWindow.PanelType panType,
			MainWindow.clPanelGrid PG = null)
		{
			FuncTrace(true);
			clWindowsMenuGrid wmg = new clWindowsMenuGrid();
			wmg.PanType = panType;
			wmg.PG = PG;
			wmg.tbl.Text = sItemName;
			wmg.tbl.VerticalAlignment = VerticalAlignment.Center;
			wmg.tbl.Width = 130;

			wmg.b_OK.Width = 35;
			wmg.b_OK.Content = panType == MainWindow.PanelType.Collection ? "OK" : "...";
			wmg.b_OK.HorizontalAlignment = HorizontalAlignment.Right;
			wmg.b_OK.HorizontalContentAlignment = HorizontalAlignment.Center;
			wmg.b_OK.Click += b_OK_Click;
			Grid.SetColumn(wmg.b_OK, 3);

			wmg.b_Delete.Width = 25;
			wmg.b_Delete.Click += b_DeleteCollectionOrDir_Panel_Click;
			Grid.SetColumn(wmg.b_Delete, 4);

			wmg.gr_NewMenuItem.ColumnDefinitions.Add(new ColumnDefinition()); // define Columns
			wmg.gr_NewMenuItem.ColumnDefinitions.Add(new ColumnDefinition());
			wmg.gr_NewMenuItem.ColumnDefinitions.Add(new ColumnDefinition());
			wmg.gr_NewMenuItem.ColumnDefinitions.Add(new ColumnDefinition());
			wmg.gr_NewMenuItem.ColumnDefinitions.Add(new ColumnDefinition());
			wmg.gr_NewMenuItem.ColumnDefinitions[1].Width = new GridLength(15);
			wmg.gr_NewMenuItem.Children.Add(wmg.tbl);
			wmg.gr_NewMenuItem.Children.Add(wmg.b_OK);
			wmg.gr_NewMenuItem.Children.Add(wmg.b_Delete);
			if (panType != MainWindow.PanelType.Collection) {
				wmg.tb.Visibility = Visibility.Hidden;
			}
			wmg.tb.Text = sValue;
			wmg.tb.Background = Brushes.White;
			wmg.tb.HorizontalAlignment = HorizontalAlignment.Right;
			wmg.tb.Width = 90;
			wmg.tb.HorizontalContentAlignment = HorizontalAlignment.Center;
			wmg.tb.VerticalContentAlignment = VerticalAlignment.Center;
			wmg.tb.Foreground = Brushes.DarkGray;
			wmg.tb.GotFocus += tb_GotFocus;
			wmg.tb.LostFocus += tb_LostFocus;

			Grid.SetColumn(wmg.tb, 2);
			wmg.gr_NewMenuItem.Children.Add(wmg.tb);
			// The clWindowsMenuGrid goes into the Tag of the grid and of each child. The click and
			// focus handlers rely on this to recover it from their sender.
			wmg.gr_NewMenuItem.Tag = wmg.tbl.Tag = wmg.tb.Tag = wmg.b_OK.Tag = wmg.b_Delete.Tag = wmg;
			FuncTrace(false);
			return wmg.gr_NewMenuItem;
		}

		/// <summary>
		/// Acts only for rows tied to a panel with a saved view. Confirming deletes the view, keeps
		/// the Windows submenu open and rebuilds it.
		/// </summary>
		void b_DeleteCollectionOrDir_Panel_Click(object sender, RoutedEventArgs e)
		{
			FuncTrace(true);
			clWindowsMenuGrid wmg = (sender as Button).Tag as clWindowsMenuGrid;
			if (wmg.PG != null && wmg.PG.VSI != null) {
				DialogBox dbx = new DialogBox(ts_Confirmpaneldeleting,
					ts_DoYoureallywanttodelete + (wmg.PG.PanType == MainWindow.PanelType.Collection ? ts_collection : ts_directorywindow) + wmg.PG.PanName + "?");
				dbx.OK_Pressed = () => {
					Trace(DbgT.Invoke, "b_DeleteCollectionOrDir_Panel_Click -> db.OK_Pressed", 2);
					wmg.PG.VSI.Delete();
					mi_Windows.IsSubmenuOpen = true;
					FillWindowsMenu();
				};
				// The dialog is shown through the dispatcher, after the current click has finished
				// being handled.
				Application.Current.Dispatcher.BeginInvoke((Action)(() => {
					FuncTrace(true);
					dbx.Show();
					FuncTrace(false);
				}), null);


			}
			FuncTrace(false);
		}

		/// <summary>
		/// Collection rows rebuild the menu afterwards, so a new or renamed collection appears in
		/// the list.
		/// </summary>
		void b_OK_Click(object sender, RoutedEventArgs e)
		{
			FuncTrace(true);
			mi_CollectionOrFileList_Click(sender, e);
			clWindowsMenuGrid wmg = (sender as Button).Tag as clWindowsMenuGrid;
			if (wmg.PanType == MainWindow.PanelType.Collection) {
				FillWindowsMenu();
			}
			FuncTrace(false);
		}

		/// <summary>
		/// Returns the name box to its idle look and stops Enter from triggering this row's OK
		/// button.
		/// </summary>
		void tb_LostFocus(object sender, RoutedEventArgs e)
		{
			clWindowsMenuGrid wmg = (sender as FrameworkElement).Tag as clWindowsMenuGrid;
			wmg.tb.Foreground = Brushes.DarkGray;
			wmg.b_OK.IsDefault = false;
		}

		/// <summary>
		/// Clears the box on every focus and makes the row's OK button the default, so Enter
		/// confirms the typed name.
		/// </summary>
		void tb_GotFocus(object sender, RoutedEventArgs e)
		{
			clWindowsMenuGrid wmg = (sender as FrameworkElement).Tag as clWindowsMenuGrid;
			wmg.tb.Foreground = Brushes.Black;
			wmg.tb.Text = "";
			wmg.b_OK.IsDefault = true;
		}

		/// <summary>
		/// ItemList and EventHandlerList are matched by index: switch, rename, delete, plus change
		/// directory for Directory panels. The loop runs over ItemList.Count, so a new item needs
		/// its handler at the same position.
		/// </summary>
		private void CreateSubMenu(System.Windows.Controls.MenuItem mi, MainWindow.clPanelGrid pg)
		{
			FuncTrace(true);
			mi.Items.Clear();
			List<TransString> ItemList = new List<TransString>(new TransString[] { ts_Switchtopanel, ts_Rename, ts_Delete });
			if (pg.PanType == MainWindow.PanelType.Directory) {
				ItemList.Add(ts_Changedirectory);
			}
			List<RoutedEventHandler> EventHandlerList = new List<RoutedEventHandler> {
				(e1, e2) => pg.VSI.Show(),

				(o1, o2) => {
					w_RenamePanel.Owner = this;
					w_RenamePanel.Title = QuestionWindow.ts_Renamepanel.Translation;
					w_RenamePanel.tbl_Center.Trans().Text = TransString.Format("{0} {1}", new TransString[] { QuestionWindow.ts_Renamepanel.Translation, pg.PanName });
					w_RenamePanel.tb_CollName.Text = pg.PanName;
					w_RenamePanel.Tag = pg;
					// Removing before adding keeps a single subscription on the shared rename
					// window, however often the submenu is used.
					w_RenamePanel.OK_Pressed -= RenamePanel_OKPressed;
					w_RenamePanel.OK_Pressed += RenamePanel_OKPressed;

					TransProxy.RecursiveUpdate(w_RenamePanel);
					w_RenamePanel.Show();
					// Text selection is queued on the dispatcher so it happens after Show.
					Application.Current.Dispatcher.BeginInvoke((Action)(() => {
						FuncTrace(true);
						w_RenamePanel.tb_CollName.SelectAll();
						FuncTrace(false);
					}), null);
				},

				(object o1, RoutedEventArgs o2) => {
							if (pg != null && pg.VSI != null)
							 {
								DialogBox dbx = new DialogBox(ts_Confirmpaneldeleting,
									ts_DoYoureallywanttodelete + (pg.PanType == MainWindow.PanelType.Collection ? ts_collection : ts_directorywindow) + pg.PanName + "?");
								dbx.Owner = this;
								dbx.OK_Pressed = () => {
									pg.VSI.Delete();
									mi_Windows.IsSubmenuOpen = true;
									FillWindowsMenu();
								};
								Application.Current.Dispatcher.BeginInvoke((Action)(() => {
									FuncTrace(true);
									dbx.Show();
									FuncTrace(false);
								}), null);


							}
				}
			};
			if (pg.PanType == MainWindow.PanelType.Directory) {
				// Passes the panel itself as the sender to b_FolderTree_Click.
				EventHandlerList.Add((o1, o2) => b_FolderTree_Click(pg, null));
			}
			int l = ItemList.Count;
			for (int i = 0; i < l; i++) {
				MenuItem NewMi = new MenuItem();
				NewMi.Trans().Title = ItemList[i];
				NewMi.Click += EventHandlerList[i];
				mi.Items.Add(NewMi);

			}
			FuncTrace(false);
		}

		/// <summary>
		/// Finds the panel through the rename window's Tag. It rebuilds SettingsStr from the type
		/// and the new name with spaces turned into underscores, e.g. a Collection renamed "My Mix"
		/// gives "Collection_My_Mix".
		/// </summary>
		private void RenamePanel_OKPressed(object sender, EventArgs e)
		{
			FuncTrace(true);
			MainWindow.clPanelGrid pg = (sender as QuestionWindow).Tag as MainWindow.clPanelGrid;
			pg.PanName = w_RenamePanel.tb_CollName.Text;
			pg.VSI.SetTitle(pg.PanName);
			pg.VSI.SettingsStr = pg.PanType.ToString() + "_" + pg.PanName.Replace(' ', '_');
			FuncTrace(false);
		}


		/// <summary>
		/// Appends a disabled bold header and then one submenu per panel whose created item is a
		/// Grid with children. The "none" placeholder appears only when the panel count is zero,
		/// not when every panel is skipped. A separator is added last.
		/// </summary>
		void AddTypedItemsToMenu(MainWindow.PanelType panType)
		{
			FuncTrace(true);
			int l = panType == MainWindow.PanelType.Collection ? ViewPanels.CollectionsCount : ViewPanels.DirListsCount;

			System.Windows.Controls.MenuItem NewMi = new System.Windows.Controls.MenuItem();
			NewMi.Header = panType == MainWindow.PanelType.Collection ? ts_Collections : ts_Directorypanels;
			NewMi.IsEnabled = false;
			NewMi.FontWeight = FontWeights.Bold;
			mi_Windows.Items.Add(NewMi);

			for (int i = 0; i < l; i++)
			{
				clPanelGrid PanGr = panType == MainWindow.PanelType.Collection ? ViewPanels.GetCollection(i) :
																				 ViewPanels.GetDirectory(i);
				if (PanGr.VSI.CreatedItem != null && (PanGr.VSI.CreatedItem as Grid).Children.Count != 0) {
					NewMi = new System.Windows.Controls.MenuItem();
					NewMi.Header = PanGr.PanName;
					CreateSubMenu(NewMi, PanGr);
					mi_Windows.Items.Add(NewMi);
				}
			}
			if (l == 0) {

				NewMi = new System.Windows.Controls.MenuItem();
				NewMi.Header = panType == MainWindow.PanelType.Collection ? ts_Nocollections : ts_Dirpanelsisnotdefined;
				NewMi.IsEnabled = false;
				mi_Windows.Items.Add(NewMi);
			}
			mi_Windows.Items.Add(new System.Windows.Controls.Separator());
			FuncTrace(false);
		}

		private string GetNameFromFieldInfo(FieldInfo fi)
		{
			return fi.Name;
		}

		/// <summary>
		/// Collects the public field names of the button-panel type and drops the first one
		/// returned. Saved main-window views whose SettingsStr is not in that list are deleted.
		/// </summary>
		public void ClearOldVSIs()
		{
			FuncTrace(true);
			List<ViewSaveInfo> DeleteVSIs = new List<ViewSaveInfo>();
			FieldInfo[] fi = awPanels.awButtonPanel.GetType().GetFields();
			List<string> KnownNames = new List<string>(from x in fi select x.Name);
			KnownNames.RemoveAt(0);
			// Views are gathered first and deleted in a second loop, so Saves is not changed while
			// it is being enumerated.
			foreach (ViewSaveInfo vsi in AppViews.Instance.Saves) {
				if (KnownNames.IndexOf(vsi.SettingsStr) == -1 && vsi.WindowInfo.MainWindow) {
					DeleteVSIs.Add(vsi);
				}
			}
			foreach (ViewSaveInfo vsi in DeleteVSIs) {
				vsi.Delete();
			}
			FuncTrace(false);
		}

		/// <summary>
		/// Clearing must come first and closed panels are removed before listing, so the menu never
		/// shows stale entries.
		/// </summary>
		private void FillWindowsMenu()
		{
			FuncTrace(true);
			mi_Windows.Items.Clear();

			ViewPanels.DeleteClosedPanels();
			AddTypedItemsToMenu(MainWindow.PanelType.Collection);
			AddTypedItemsToMenu(MainWindow.PanelType.Directory);
			MenuItem NewMi;

			// New collection

			NewMi = new MenuItem();
			NewMi.Trans().Title = ts_Newcollection;
			NewMi.Click += mi_NewCollection_Click;
			NewMi.Tag = MainWindow.PanelType.Collection;
			mi_Windows.Items.Add(NewMi);

			// New file list
			NewMi = new MenuItem();
			NewMi.Trans().Title = ts_Newdirectorywindow;
			NewMi.Click += mi_NewFileList_Click;
			NewMi.Tag = MainWindow.PanelType.Directory;
			mi_Windows.Items.Add(NewMi);
			FuncTrace(false);
		}

		/// <summary>
		/// SubmenuOpened is a routed event that also arrives when a panel's own submenu opens.
		/// Rebuilding then would replace the items being opened, so it only runs when no child
		/// submenu is open.
		/// </summary>
		private void mi_Windows_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			bool HaveOpenedSubmenu = false;
			foreach (object o in mi_Windows.Items) {
				if (o is MenuItem && (o as MenuItem).IsSubmenuOpen) {
					HaveOpenedSubmenu = true;
					break;
				}
			}
			if (!HaveOpenedSubmenu) {
				FillWindowsMenu();
			}
		}
		/// <summary>
		/// Queued on the dispatcher; it sets the owner and refreshes translated text before the
		/// window appears.
		/// </summary>
		private void ShowQuestionWindow(QuestionWindow w)
		{
			Application.Current.Dispatcher.BeginInvoke((Action)(() =>
			{
				FuncTrace(true);
				w.Owner = this;
				TransProxy.RecursiveUpdate(w);
				w.Show();
				FuncTrace(false);
			}), new object[] {});
		}

		/// <summary>
		/// Clears the name box, then creates and registers a directory panel with that empty name
		/// before the dialog opens. The panel travels in the dialog's Tag to the OK and cancel
		/// handlers, and each handler is removed before being added so it fires once.
		/// </summary>
		private void mi_NewFileList_Click(object sender, RoutedEventArgs e)
		{
			FuncTrace(true);

			w_NewFileList.WinType = QuestionWindow.eWindowType.FileList;
			w_NewFileList.tb_DirName.Trans().Text = "";
			w_NewFileList.b_Browse.Click -= b_FolderTree_Click;
			w_NewFileList.b_Browse.Click += b_FolderTree_Click;

			clPanelGrid PanGr = new clPanelGrid(MainWindow.PanelType.Directory, w_Main);
			PanGr.CreateAndShowPanel(w_NewFileList.tb_DirName.Text, true);
			ViewPanels.Items.Add(PanGr);

			w_TreeViewDialog.OK_Pressed -= w_TreeViewDialog_OK_Pressed;
			w_TreeViewDialog.OK_Pressed += w_TreeViewDialog_OK_Pressed;
			w_NewFileList.Tag = PanGr;
			w_NewFileList.OK_Pressed -= w_NewFileList_OK_Pressed;
			w_NewFileList.OK_Pressed += w_NewFileList_OK_Pressed;
			w_NewFileList.Cancel_Pressed -= w_NewFileList_Cancel_Pressed;
			w_NewFileList.Cancel_Pressed += w_NewFileList_Cancel_Pressed;
			ShowQuestionWindow(w_NewFileList);
			FuncTrace(false);
		}

		/// <summary>
		/// Cancelling throws away the panel created when the dialog was opened.
		/// </summary>
		private void w_NewFileList_Cancel_Pressed(object sender, EventArgs e)
		{
			clPanelGrid PanGr = (sender as QuestionWindow).Tag as MainWindow.clPanelGrid;
			PanGr.VSI.Delete();
			ViewPanels.Items.Remove(PanGr);
		}

		/// <summary>
		/// A path that makes the DirectoryInfo constructor throw leaves SelectedDir null.
		/// </summary>
		private void w_NewFileList_OK_Pressed(object sender, EventArgs e)
		{
			FuncTrace(true);
			clPanelGrid PanGr = (sender as QuestionWindow).Tag as MainWindow.clPanelGrid;
			if (w_NewFileList.tb_Directory.Text != "") {
				try {
					PanGr.SelectedDir.Dir = new DirectoryInfo(w_NewFileList.tb_Directory.Text.Trim());
				}
				catch {
					PanGr.SelectedDir = null;
				}
			}
			// Without a directory, the panel is discarded and a message is shown whose callback
			// opens the dialog again, which creates a fresh panel.
			if (PanGr.SelectedDir == null) {
				ShownMessages.Remove(ts_Enterthepathtoadirectory);
				ShowMessageViaInoke(ts_Enterthepathtoadirectory, "", () => mi_NewFileList_Click(sender, null), false);
				PanGr.VSI.Delete();
				ViewPanels.Items.Remove(PanGr);
				return;
			}
			else {
				if (w_NewFileList.tb_DirName.Text != "") {
					PanGr.PanName = w_NewFileList.tb_DirName.Text;
				}
				else {
					// An empty panel name falls back to the directory's full path, so no name and
					// the path C:\Music gives a panel titled C:\Music.
					PanGr.PanName = w_NewFileList.tb_DirName.Text == "" ? PanGr.SelectedDir.Dir.FullName : w_NewFileList.tb_DirName.Text;
				}
				PanGr.VSI.SetTitle(PanGr.PanName);
				PanGr.VSI.Show();
				PanGr.CG.SetDefaultColWidths();
			}
			FuncTrace(false);
		}

		/// <summary>
		/// Copies the chosen folder's full path into the directory box and its last name segment
		/// into the name box.
		/// </summary>
		private void w_TreeViewDialog_OK_Pressed(object sender, EventArgs e)
		{
			w_NewFileList.tb_Directory.Text = w_TreeViewDialog.SelectedDir.Dir.FullName;
			w_NewFileList.tb_DirName.Text = w_TreeViewDialog.SelectedDir.Dir.Name;
		}

		private void mi_NewCollection_Click(object sender, RoutedEventArgs e)
		{
			FuncTrace(true);

			w_NewCollection.WinType = QuestionWindow.eWindowType.Collection;
			w_NewCollection.OK_Pressed -= w_NewCollection_OK_Pressed;
			w_NewCollection.OK_Pressed += w_NewCollection_OK_Pressed;
			ShowQuestionWindow(w_NewCollection);
			FuncTrace(false);
		}

		/// <summary>
		/// An empty name only shows a message. Otherwise a collection panel is registered and shown
		/// under the typed name.
		/// </summary>
		private void w_NewCollection_OK_Pressed(object sender, EventArgs e)
		{
			FuncTrace(true);
			if (w_NewCollection.tb_CollName.Text == "") {
				ShowMessageViaInoke(ts_Entercollectionname);
				return;
			}
			clPanelGrid PanGr = new clPanelGrid(MainWindow.PanelType.Collection, w_Main);
			ViewPanels.Items.Add(PanGr);
			PanGr.CreateAndShowPanel(w_NewCollection.tb_CollName.Text, false);
			FuncTrace(false);
		}

		/// <summary>
		/// The sender is either a menu item whose Header grid carries the row in its Tag, or the
		/// row's OK button.
		/// </summary>
		private void mi_CollectionOrFileList_Click(object sender, RoutedEventArgs e)
		{
			try {
				FuncTrace(true);
				FrameworkElement fe = (FrameworkElement)FocusManager.GetFocusedElement(menu_MainMenu);
				clWindowsMenuGrid wmg = null;
				clPanelGrid PanGr = null;
				// possible items of Senders: menu item, ok button
				if (sender is MenuItem) {
					wmg = ((sender as MenuItem).Header as Grid).Tag as clWindowsMenuGrid;
				}
				if (sender is Button) {
					wmg = (sender as Button).Tag as clWindowsMenuGrid;
				}
				PanGr = wmg.PG;
				string s = wmg.tb.Text;
				MainWindow.PanelType pt = wmg.PanType; // Collection or FileList
				// For an existing panel, a non-empty new name that differs from the current one
				// and is not sMenuItem_AnotherName renames it and rebuilds SettingsStr. Any other
				// text just brings the panel forward.
				if (PanGr != null) {
					if (s != "" && s != sMenuItem_AnotherName && PanGr.PanName != s) {
						PanGr.PanName = s;
						PanGr.VSI.SetTitle(s);
						PanGr.VSI.SettingsStr = PanGr.PanType.ToString() + "_" + s.Replace(' ', '_');
					}
					else {
						PanGr.VSI.Show();
					}
				}
				else {
					// Without a panel, a collection needs a real name (not empty and not
					// sMenuItem_EnterName). A directory panel is created even with an empty name,
					// and the folder picker opens straight after.
					if (s == "" || s == sMenuItem_EnterName) {
						if (pt == MainWindow.PanelType.Collection) {
							ShowMessageViaInoke(ts_Entercollectionname);
							return;
						}
					}
					PanGr = new clPanelGrid(pt, w_Main);
					ViewPanels.Items.Add(PanGr);
					PanGr.CreateAndShowPanel(s, false);
					if (pt == MainWindow.PanelType.Directory) {
						b_FolderTree_Click(PanGr.b_FolderTree, null);
					}
				}
			}
			catch (Exception ex) {
				Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
			}
			finally {
				FuncTrace(false);
			}
		}

		/// <summary>
		/// Compares by exact file name and stops at the first match.
		/// </summary>
		public bool IsFilePresentInButtonLayers(string FileName)
		{
			foreach ( var l in DefaultButtonLayers ) {
				if( l.FileName == FileName ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the Skins menu with the default entry first, tagged sDefaultSkin. It then adds
		/// one entry per *.skin file in the Skins folder beside the main assembly, with the
		/// extension removed and the FileInfo in Tag, so "Dark.skin" shows as "Dark".
		/// </summary>
		public void FindSkinDirs(string CurSkinFile )
		{
			try {
				FuncTrace(true);
				mi_Skins.Items.Clear();
				MenuItem mi = new MenuItem();
				mi.Header = ts_DefaultSkin;
				mi.Tag = sDefaultSkin;
				mi.Click += mi_SkinSelect_Click;
				mi_Skins.Items.Add( mi );
				string sSkinsDir = AppInfo.MainAssembly.Location;
				sSkinsDir = new FileInfo( sSkinsDir ).Directory.FullName + "\\Skins";
				// CurrentSkin starts as the default, so a CurSkinFile not found among the files
				// leaves the default in effect.
				w_Main.CurrentSkin = sDefaultSkin;
				DirectoryInfo dir;
				try {
					dir = new DirectoryInfo( sSkinsDir );
				}
				catch {
					// no Skins directory
					mi.IsChecked = true;
					return;
				}
				bool HaveNotDefaultSkin = false;
				// The default entry is checked when no skin or the default is requested, the
				// folder is missing or it holds no skin files.
				if( CurSkinFile == "" || CurSkinFile == sDefaultSkin ) {
					HaveNotDefaultSkin = true;
				}
				if( !dir.Exists ) {
					HaveNotDefaultSkin = true;
				}
				else {
					FileInfo[] fi = dir.GetFiles( "*.skin" );
					if( fi.Count() == 0 ) {
						HaveNotDefaultSkin = true;
					}
					else {
						foreach ( FileInfo f in fi ) {
							MenuItem SkinMi = new MenuItem();
							SkinMi.Header = f.Name.Remove( f.Name.LastIndexOf('.') );
							SkinMi.Tag = f;
							SkinMi.Click += mi_SkinSelect_Click;
							mi_Skins.Items.Add( SkinMi );
							// Matching is on the file name only, while CurrentSkin is set to the
							// full path.
							if( CurSkinFile == f.Name ) {
								SkinMi.IsChecked = true;
								w_Main.CurrentSkin = f.FullName;
							}

						}
					}
				}
				mi.IsChecked = HaveNotDefaultSkin;
				if (HaveNotDefaultSkin) {
					w_Main.CurrentSkin = sDefaultSkin;
				}

			}
			catch (Exception ex) {
				Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
			}
			finally {
				FuncTrace(false);
			}
		}
	}
}
