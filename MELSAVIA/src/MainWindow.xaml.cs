/*
 * Hosts the main window: a DevExpress dock manager that opens tabbed child views, a toolbar built
 * from the menu, a background image and logo the user can change, and title indicators for order
 * collection and sales sync. On load, setup runs in a fixed order: title, status text, license
 * label, menu authority, toolbar, logo and dock menu. Once the window has rendered, it opens the
 * daily report view and starts a 10-second timer. Each timer tick refreshes two status flags from
 * the database, and clicking an indicator reads its flag to decide whether to request a stop or a
 * start. Background settings live in application Settings, while the logo path lives in a per-form
 * user config.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using MjLib;
using MjLib.DB;
using MjWpfControls;
using MjWpfForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Printing;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Markup;
using MELSAVIA.Modules;
using MELSAVIA.Properties;
using System.Windows.Threading;

using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Application = System.Windows.Application;
using Path = System.IO.Path;
using Control = System.Windows.Controls.Control;
using Separator = System.Windows.Controls.Separator;

namespace MELSAVIA
{
	using MELSAVIA.BackupUI;
	using MELSAVIA.Dialogs;
	using MELSAVIA.DbObject;

	public partial class MainWindow : Window
	{
		/// <summary>
		/// Image taken from the XAML brush on the first MainImageChange call; it is restored
		/// whenever no custom image file is available.
		/// </summary>
		private ImageSource mainImageSource;
		/// <summary>
		/// Default gray dock background (RGB 238,238,238); it is also forced in tile mode and saved
		/// by the reset-color menu.
		/// </summary>
		private SolidColorBrush nomalDockPanelColor = new SolidColorBrush(Color.FromRgb(238, 238, 238));      
		/// <summary>
		/// Pixel size of the current background image, used to size the brush viewport; 341 x 208
		/// is restored whenever the built-in image is used.
		/// </summary>
		private double dImgBrushWidth = 341;
		private double dImgBrushHeight = 208;

		/// <summary>
		/// Per-form user settings keyed by this window's type name; they hold the logo file path.
		/// </summary>
		private IConfigManager m_cfgForm;
		public bool m_isForceExit = false;
		/// <summary>
		/// Static, so every MdiChildShow overload and the closing path can close whichever loading
		/// dialog is open.
		/// </summary>
		public static WaitDialog LoadingDialog;
		private DispatcherTimer m_tmr;
		/// <summary>
		/// Set by CheckCollect and CheckSync on each timer tick; the indicator click handlers read
		/// these cached values without querying again, so both read false before the first tick.
		/// </summary>
		private bool m_bMELSAVIAColYn = false;
		private bool m_bMELSAVIASyncYn = false;


		public MainWindow()
		{
			InitializeComponent();

			// A class handler runs for every UIElement, so plain letter keys without Alt do not
			// fire access keys anywhere in the application.
			EventManager.RegisterClassHandler(typeof(UIElement), AccessKeyManager.AccessKeyPressedEvent, new AccessKeyPressedEventHandler(OnAccessKeyPressed));

			m_cfgForm = GMod.GetUserConfig(this.GetType().Name, 1);
		}

		private static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
		{
			// Only unscoped, untargeted presses without Alt are swallowed; marking them handled
			// stops WPF from routing the key to an access-key target.
			if (!e.Handled && e.Scope == null && e.Target == null && (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
			{
				e.Target = null;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Toolbar label overrides keyed by menu item Name; an entry with non-empty text replaces
		/// the item header in CreateToolbarButton.
		/// </summary>
		private Dictionary<string, string> menuItemsAlias = new Dictionary<string, string>();

		#region 이벤트 핸들러 

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (DXSplashScreen.IsActive)
				DXSplashScreen.Close();

			// Set before setup so code that reads Application.Current.MainWindow, such as
			// ShowLoadingDialog, gets this window.
			Application.Current.MainWindow = this;
			DoWindowLoaded();

			// The first call captures the XAML image before anything replaces it, so it can be
			// restored later.
			MainImageChange(true);
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			DoWindowContentRendered();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// DoWindowClosing returns false when any child document refuses to close; cancelling
			// keeps the main window open.
			if (!DoWindowClosing())
			{
				e.Cancel = true;
				return;				
			}
		}

		private void DockPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			//로고 삭제
			if (Keyboard.Modifiers == 0)
			{
				if (MsgBox.ShowYesNo("기본 아이콘으로 변경하시겠습니까?") == MessageBoxResult.No)
					return;

				// An empty stored path means the built-in logo is already in use.
				if (m_cfgForm.GetValue("메인창_아이콘경로", string.Empty) == string.Empty)
				{
					MsgBox.ShowInformation("이미 기본 아이콘입니다.");
					return;
				}

				m_cfgForm.SetValue("메인창_아이콘경로", string.Empty);
				// LoadUserLogoImage sees that the path differs from the one kept in imgLogo.Tag
				// and reloads, falling back to the built-in logo for an empty path.
				LoadUserLogoImage();
			}
		}

		private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (MsgBox.ShowYesNo("아이콘을 변경하시겠습니까?\n\n- 권장 아이콘: 32 x 32 픽셀 png파일\n- 마우스 우클릭 시 기본 아이콘으로 변경할 수 있습니다.") == MessageBoxResult.No)
				return;

			var dlg = new Microsoft.Win32.OpenFileDialog
				{
					DefaultExt = ".png",
					Filter = "Images |*.jpg; *.gif; *.bmp; *.png;" +
									"|JPEG |*.jpg" +
									"|GIF |*.gif" +
									"|BMP |*.bmp" +
									"|PNG |*.png" +
									"|All files|*.*",
				};

			if (dlg.ShowDialog(this) == true)
			{
				// Stores the chosen path; LoadUserLogoImage falls back to the built-in logo if the
				// file can't be loaded.
				m_cfgForm.SetValue("메인창_아이콘경로", dlg.FileName);
				LoadUserLogoImage();
			}
		}


		/// <summary>
		/// Rebuilds the toolbar from the current menu after a save and refreshes its display.
		/// </summary>
		private void SaveWindowHandler(string _code, SaveMode _saveMode)
		{
			LoadToolbarMenu();
			mainToolBar.Items.Refresh();
		}

		private void MainToolBarItem_Click(object sender, RoutedEventArgs e)
		{
			Button btnItem = sender as Button;

			if (btnItem == null)
				return;

			// Toolbar buttons are named "btn" plus the menu item name, so stripping three
			// characters recovers the menu item: "btnmnuClose" becomes "mnuClose". The click is
			// then raised on that menu item, so the button and the menu share one handler.
			MenuItem mnuItem = this.FindName(btnItem.Name.Remove(0, 3)) as MenuItem;

			if (mnuItem == null)
				return;

			mnuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
		}

		private void mnuDailyReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon newUC = new DailyReportUC();
			MdiChildShow(newUC);
		}
		private void mnuClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		#endregion

		#region 메인 이미지 지정 이벤트 핸들러
		private void mnuImageChange_Click(object sender, RoutedEventArgs e)
		{
			// Configure open file dialog box
			var dlg = new Microsoft.Win32.OpenFileDialog
				{
					DefaultExt = ".jpg",
					Filter = "Pictures (*.png;*.bmp;*.jpg;*.gif;)|*.png;*.bmp;*.jpg;*.gif"
				};

			// Show open file dialog box
			var result = dlg.ShowDialog();

			// Process open file dialog box results
			if (result == false || result == null)
				return;

			// Guards against a path that no longer exists when it is used.
			if (File.Exists(dlg.FileName) == false)
			{
				MsgBox.ShowInformation("파일을 찾을 수 없습니다.");
				return;
			}

			// Despite its name, MainWindowBackgroundImgClear set to true means an image should be
			// shown; MainImageChange clears the image and returns early when it is false.
			Settings.Default.MainWindowBackgroundImgClear = true;
			Settings.Default.MainWindowBackgroundImg = dlg.FileName;
			Settings.Default.Save();

			MainImageChange();
		}
		private void mnuImageClear_Click(object sender, RoutedEventArgs e)
		{
			// Clearing the flag makes later MainImageChange calls, for example from the tile menu,
			// keep the background empty.
			imgBrush.ImageSource = null;
			Settings.Default.MainWindowBackgroundImgClear = false;
			Settings.Default.Save();
		}

		private void mnuImageNomal_Click(object sender, RoutedEventArgs e)
		{
			Settings.Default.MainWindowBackgroundImgClear = true;
			// An empty path makes MainImageChange fall back to the image captured from XAML on
			// first load.
			Settings.Default.MainWindowBackgroundImg = string.Empty;
			Settings.Default.Save();
			MainImageChange();
		}

		private void dockManager_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Only the first item returned by GetItems decides the outcome: the loop breaks
				// either when that item is active or at the start of the second iteration.
				BaseLayoutItem[] itemTotal = dockManager.GetItems();
				int iCount = 0;
				bool bChangeMenu = false;
				foreach (BaseLayoutItem item in itemTotal)
				{
					if (iCount == 0 && item.IsActive)
					{
						bChangeMenu = true;
						break;
					}

					if (iCount > 0)
						break;

					iCount++;
				}

				// The context menu opens at the mouse only when that first item is active;
				// otherwise it is disabled and hidden, so no menu appears.
				if (bChangeMenu)
				{
					dockManager.ContextMenu.IsEnabled = true;
					dockManager.ContextMenu.PlacementTarget = dockManager;
					dockManager.ContextMenu.Placement = PlacementMode.MousePoint;
					dockManager.ContextMenu.IsOpen = true;
					dockManager.ContextMenu.Visibility = Visibility.Visible;
				}
				else
				{
					dockManager.ContextMenu.IsEnabled = false;
					dockManager.ContextMenu.IsOpen = false;
					dockManager.ContextMenu.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				GMod.ExceptionCommon(ex);
			}
		}

		private void dockManager_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A left click on the dock manager closes an open background context menu.
			if (dockManager.ContextMenu.IsOpen == true)
			{
				dockManager.ContextMenu.IsEnabled = false;
				dockManager.ContextMenu.IsOpen = false;
				dockManager.ContextMenu.Visibility = Visibility.Collapsed;
			}
		}

		private void mnuImageMenuClose_Click(object sender, RoutedEventArgs e)
		{
			dockManager.ContextMenu.IsEnabled = false;
			dockManager.ContextMenu.IsOpen = false;
			dockManager.ContextMenu.Visibility = Visibility.Collapsed;
		}

		private void mnuImageTile_Click(object sender, RoutedEventArgs e)
		{
			// The two items act as a radio pair: checking one unchecks the other, and a click that
			// left the current item unchecked re-checks it so one always stays checked.
			if (((MenuItem)sender).IsChecked == true)
			{
				mnuImageNone.IsChecked = false;
			}
			else
			{
				mnuImageTile.IsChecked = true;
			}

			// Saved as an int; MainImageChange casts it back to TileMode.
			Settings.Default.MainWindowBackgroundTileMode = (int)TileMode.Tile;
			Settings.Default.Save();

			MainImageChange();
		}

		private void mnuImageNone_Click(object sender, RoutedEventArgs e)
		{
			if (((MenuItem)sender).IsChecked == true)
			{
				mnuImageTile.IsChecked = false;
			}
			else
			{
				mnuImageNone.IsChecked = true;
			}

			Settings.Default.MainWindowBackgroundTileMode = (int)TileMode.None;
			Settings.Default.Save();

			MainImageChange();
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Only a centered (non-tiled) image needs recentering, because tile viewports start at
			// 0,0. For example, a 1000 x 600 dock with a 341 x 208 image gives a viewport at
			// (329.5, 196).
			if (imgBrush.TileMode == System.Windows.Media.TileMode.None)
			{
				imgBrush.Viewport = new System.Windows.Rect(
				(dockManager.ActualWidth - dImgBrushWidth) / 2,
				(dockManager.ActualHeight - dImgBrushHeight) / 2,
				dImgBrushWidth, dImgBrushHeight);
			}
		}

		private void mnuImageColorChange_Click(object sender, RoutedEventArgs e)
		{
			try
			{			
				var myDlg = new System.Windows.Forms.ColorDialog();

				if (myDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// Known colors save their name, such as "Red"; other colors give an ARGB hex
					// name such as "ff336699", which gets a "#" prefix so BrushConverter in
					// MainImageChange can parse it.
					if (myDlg.Color.IsNamedColor == true)
						Settings.Default.MainWindowBackgroundColor = myDlg.Color.Name.ToString();
					else
						Settings.Default.MainWindowBackgroundColor = "#" + myDlg.Color.Name.ToString();

					Settings.Default.Save();

					// The color is already saved at this point; in tile mode MainImageChange
					// forces the default gray, so the color only shows after switching to centered
					// or removing the image.
					if (imgBrush.TileMode == TileMode.Tile && Settings.Default.MainWindowBackgroundImgClear == true)
					{
						MsgBox.ShowInformation("로고가 타일형으로 배치되어 있으면 배경색이 적용되지 않습니다.\n\n가운데 배치 또는 로고를 없앨 경우만 적용됩니다.");
						return;
					}

					// Applies the color at once in centered or no-image mode.
					dockPanel.Background = new SolidColorBrush(Color.FromArgb(myDlg.Color.A, myDlg.Color.R, myDlg.Color.G, myDlg.Color.B));
				}
			}
			catch (Exception ex)
			{
				GMod.ExceptionCommon(ex);
			}
		}

		private void mnuImageNomalColor_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Stores the default gray as its "#AARRGGBB" string, which BrushConverter can read
				// back.
				Settings.Default.MainWindowBackgroundColor = nomalDockPanelColor.ToString();
				Settings.Default.Save();

				if (imgBrush.TileMode == TileMode.Tile && Settings.Default.MainWindowBackgroundImgClear == true)
				{
					MsgBox.ShowInformation("로고가 타일형으로 배치되어 있으면 배경색이 적용되지 않습니다.\n\n가운데 배치 또는 로고를 없앨 경우만 적용됩니다.");
					return;
				}

				dockPanel.Background = nomalDockPanelColor;
			}
			catch (Exception ex)
			{
				GMod.ExceptionCommon(ex);
			}
		}
		#endregion
		
		#region private methods
		/// <summary>
		/// Rebuilds the background brush from Settings. bFirstImageChange is true only from
		/// Window_Loaded. In order, the method handles the no-image flag (clear and stop), picks a
		/// custom file if it exists, loads it into memory, sets the tile mode and viewport from the
		/// image's pixel size, and assigns either the custom image or the captured default.
		/// Exceptions go to GMod.ExceptionCommon.
		/// </summary>
		private void MainImageChange(bool bFirstImageChange = false)
		{
			try
			{
				if (bFirstImageChange)
				{
					// Must run before anything assigns imgBrush.ImageSource, or the built-in image
					// would be lost.
					mainImageSource = imgBrush.ImageSource;

					if (Settings.Default.MainWindowBackgroundTileMode == (int)TileMode.None)
					{
						mnuImageNone.IsChecked = true;
						mnuImageTile.IsChecked = false;
					}
				}

				bool bChangeImgFile = false;
				bool bServerImage = false;
				string filePath = String.Empty;

				if (Settings.Default.MainWindowBackgroundImgClear == false)
				{
					imgBrush.ImageSource = null;
					return;
				}

				//첫 실행시 이미지 없으면 설정 잘못해서 발생하는 경우 처리
				if (bFirstImageChange)
				{
					// On first load, tile mode with no custom file leaves the XAML brush untouched
					// instead of tiling the built-in image.
					if (Settings.Default.MainWindowBackgroundTileMode == (int)TileMode.Tile
						&& Settings.Default.MainWindowBackgroundImg == String.Empty)
					{
						return;
					}
				}

				if (Settings.Default.MainWindowBackgroundImg != String.Empty
					&& File.Exists(Settings.Default.MainWindowBackgroundImg))
				{
					bChangeImgFile = true;
					filePath = Settings.Default.MainWindowBackgroundImg;
				}

				// filePath stays empty unless the setting names an existing file, so this flag is
				// true in the same cases as bChangeImgFile.
				if (File.Exists(filePath))
					bServerImage = true;

				BitmapImage tmpBitMapImg = new BitmapImage();

				if (bServerImage == true)
				{
					tmpBitMapImg.BeginInit();
					tmpBitMapImg.UriSource = new Uri(filePath, UriKind.RelativeOrAbsolute);
					// OnLoad reads the whole file during EndInit, so the file is not held open
					// afterward.
					tmpBitMapImg.CacheOption = BitmapCacheOption.OnLoad;
					tmpBitMapImg.EndInit();
				}
				imgBrush.Stretch = Stretch.Fill;
				imgBrush.TileMode = (TileMode)Settings.Default.MainWindowBackgroundTileMode;
				imgBrush.ViewportUnits = BrushMappingMode.Absolute;

				if (bChangeImgFile)
				{
					// This frame is created only to read the pixel size for the viewport.
					var myBitmapFrame = BitmapFrame.Create(new Uri(filePath), BitmapCreateOptions.DelayCreation, BitmapCacheOption.OnLoad);

					dImgBrushWidth = GMod.ConvertToDouble(myBitmapFrame.PixelWidth.ToString());
					dImgBrushHeight = GMod.ConvertToDouble(myBitmapFrame.PixelHeight.ToString());
				}
				else
				{
					// Size of the built-in image.
					dImgBrushWidth = 341;
					dImgBrushHeight = 208;

				}
				

				if (imgBrush.TileMode == TileMode.Tile)
				{
					// A tiled image covers the panel, so the saved color is not applied and the
					// default gray is used instead.
					dockPanel.Background = nomalDockPanelColor;
					imgBrush.Viewport = new System.Windows.Rect(0, 0, dImgBrushWidth, dImgBrushHeight);
				}
				else
				{
					// An empty saved color leaves the current background unchanged.
					if (Settings.Default.MainWindowBackgroundColor != String.Empty)
					{
						var converter = new System.Windows.Media.BrushConverter();
						var brush = (SolidColorBrush)converter.ConvertFromString(Settings.Default.MainWindowBackgroundColor);

						dockPanel.Background = brush;
					}

					// Centers the image using the same arithmetic as Window_SizeChanged.
					imgBrush.Viewport = new System.Windows.Rect((dockManager.ActualWidth - dImgBrushWidth) / 2,
					(dockManager.ActualHeight - dImgBrushHeight) / 2,
					dImgBrushWidth, dImgBrushHeight);
				}

				if (bServerImage == true)
				{
					imgBrush.ImageSource = tmpBitMapImg;
				}
				else
				{
					// Without a custom file, the image captured on first load is restored.
					imgBrush.ImageSource = mainImageSource;
				}
			}
			catch (Exception ex)
			{
				GMod.ExceptionCommon(ex);
			}
		}
 
        #endregion

		#region 타이틀 쪽 수집 상태에 따른 메뉴 기능
		private void txtMELSAVIA_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The choice uses the flag from the last timer tick, not a fresh database read.
			if (m_bMELSAVIAColYn == true)
			{
				if (MsgBox.ShowYesNo("주문수집이 실행중입니다.\n\n정지하시겠습니까?") == MessageBoxResult.Yes)
				{
					// Stopping is only a request written to the options table as '1'; the
					// indicator changes once a later CheckCollect sees the collector's connections
					// gone.
					GVar.Db.ExecuteNonQuerySilent("UPDATE options SET optvalue = '1' WHERE optname = '현동자동수집강제종료'");
					System.Windows.MessageBox.Show("요청되었습니다.", "확인");
				}
			}
			else
			{
				if (MsgBox.ShowYesNo("주문수집이 미실행중입니다.\n\n실행하시겠습니까?") == MessageBoxResult.Yes)
				{
					// Resets the option to '0' before starting the collector process.
					GVar.Db.ExecuteNonQuerySilent("UPDATE options SET optvalue = '0' WHERE optname = '현동자동수집강제종료'");
					MELSAVIAHideStart(); //현동 자동수집 숨김으로 실행
					System.Windows.MessageBox.Show("요청되었습니다.", "확인");
				}
			}
		}
		/// <summary>
		/// Starts the collector executable from the application folder with the arguments "99", the
		/// DB host, the DB user with "_m1" removed, and the DB name; for example, user "shop_m1"
		/// becomes "shop". If the file is missing, nothing happens.
		/// </summary>
		private void MELSAVIAHideStart()
		{
			string sPara1 = string.Empty;
			string sPara2 = string.Empty;
			string sPara3 = string.Empty;
			sPara3 = "ZenroVia.exe";

			sPara1 = "99";
			sPara2 = GVar.Db.DbHost;
			if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + sPara3))
			{
				var proc = new ProcessStartInfo();
				proc.UseShellExecute = true;
				proc.FileName = AppDomain.CurrentDomain.BaseDirectory + sPara3;
				// The working directory is the process's current directory, not the executable's
				// folder.
				proc.WorkingDirectory = Environment.CurrentDirectory;
				proc.Arguments = sPara1 + " " + sPara2 + " " + GVar.Db.DbUser.Replace("_m1", "") + " " + GVar.Db.DbName;
				Process.Start(proc);
			}
		}
		#endregion
		
		#region 현동 수집 주문 동기화 기능
		private void txtMELSAVIASync_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			string strSQL = string.Empty;
			strSQL = "SELECT optvalue FROM options AS a WHERE a.optname = '현동자동수집주문동기화여부'";
			DataTable dt = GVar.Db.GetDataTable(strSQL, true, true);

			// Uses the flag refreshed by CheckSync on the last tick; the indicator reflects the
			// change after the next tick.
			if (m_bMELSAVIASyncYn == true)
			{
				if (MsgBox.ShowYesNo("매출동기화가 실행중입니다.\n\n정지하시겠습니까?") == MessageBoxResult.Yes)
				{
					// The confirmation appears only when the UPDATE reports affected rows;
					// CheckSync inserts the row when it is missing.
					if (GVar.Db.ExecuteNonQuerySilent("UPDATE options SET optvalue = '0' WHERE optname = '현동자동수집주문동기화여부'") > 0)
					{
						System.Windows.MessageBox.Show("요청되었습니다.", "확인");
					}
				}
			}
			else
			{
				if (MsgBox.ShowYesNo("매출동기화가 미실행중입니다.\n\n실행하시겠습니까?") == MessageBoxResult.Yes)
				{
					if (GVar.Db.ExecuteNonQuerySilent("UPDATE options SET optvalue = '1' WHERE optname = '현동자동수집주문동기화여부'") > 0)
					{
						System.Windows.MessageBox.Show("요청되었습니다.", "확인");
					}
				}
			}
		}
		#endregion
		#region private
		/// <summary>
		///  창 기본값 불러오기 (제일 처음 생성될 때 한번만)
		/// </summary>
		private void DoWindowLoaded()
		{
			// Order matters: SetAuthority collapses denied menu items before LoadToolbarMenu runs,
			// and LoadToolbarMenu skips collapsed items, so denied functions get no toolbar
			// button.
			SetTitle();
			RefreshStatus();
			RefreshRegistedDesign();
			SetAuthority();
			LoadToolbarMenu();
			LoadUserLogoImage();
			CustomDockLayoutManager();
		}


		/// <summary>
		/// 도킹 레이아웃 매니저(차트, 그리드 부분)의 디폴트 컨텍스트 메뉴에 PIN Tab 부분 삭제
		/// </summary>
		private void CustomDockLayoutManager()
		{
			// Removes the pin-tab entry from the dock manager's default tab context menu.
			var removeAction = new RemoveBarItemAndLinkAction()
				{
					ItemName = "MenuItemPinTab"
				};

			var actions = dockManager.ContextMenuCustomizations;
			actions.Add(removeAction);

		}

		private void LoadUserLogoImage()
		{
			// The configured path is compared with imgLogo.Tag, which holds the last applied
			// configured path, so an unchanged path skips reloading. On first load the Tag is null
			// and an empty path matches it, so the XAML logo stays.
			string filePath = m_cfgForm.GetValue("메인창_아이콘경로", string.Empty);

			var oldFilePath = imgLogo.Tag == null ? string.Empty : imgLogo.Tag.ToString();

			if (filePath == oldFilePath)
				return;

			// Tag records the configured path rather than the fallback, so a later reset to empty
			// still counts as a change.
			imgLogo.Tag = filePath;

			// An empty path or a missing file falls back to the built-in logo resource.
			if (filePath == string.Empty || File.Exists(filePath) == false)
				filePath = "/Images/현동_로고_32.png";

			var tmpBitMapImg = new BitmapImage();
			// A load failure, such as an unreadable image, shows a message and falls back to the
			// built-in logo.
			try
			{
				tmpBitMapImg.BeginInit();
				tmpBitMapImg.UriSource = new Uri(filePath, UriKind.RelativeOrAbsolute);
				tmpBitMapImg.EndInit();
				imgLogo.Source = tmpBitMapImg;
			}
			catch (Exception)
			{
				MessageBox.Show("등록하신 메인창 아이콘 이미지 파일을 확인하십시오.");

				tmpBitMapImg = null;
				tmpBitMapImg = new BitmapImage();

				filePath = "/Images/현동_로고_32.png";
				tmpBitMapImg.BeginInit();
				tmpBitMapImg.UriSource = new Uri(filePath, UriKind.RelativeOrAbsolute);
				tmpBitMapImg.EndInit();
				imgLogo.Source = tmpBitMapImg;
			}
		}
		
		/// <summary>
		/// 제목 설정
		/// </summary>
		private void SetTitle()
		{
			string showVer = GVar.AppVer;

			string buildType = "";

			// The product name comes from the entry assembly's file version resource.
			string sProductName = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductName;

			// For example, 3 licenses add "[PDA3인]".
			if (GVar.License.PdaLicenseNum > 0)
				buildType += string.Format("[PDA{0}인]", GVar.License.PdaLicenseNum);

			string remote = string.Empty;

			if (Settings.Default.OpenSeeIDUse)
			{
				if (Settings.Default.OpenSeeIDType == 1)
					remote = "[원격CID 서버]";
				else
					remote = "[원격CID 클라이언트]";
			}

			string osStr = MyPC.GetOSName(GVar.MyPC.OS);

			if (GVar.MyPC.Is64bitOS)
				osStr += " - 64비트";


			// Joins the product name, version, license tag, remote-mode tag and OS name into the
			// window title.
			Title = string.Format("{0}  Ver.{1}  {2}{3}[OS: {4}]   http://www.vendor.example", sProductName, showVer, buildType, remote, osStr);
		}

		private void SetAuthority()
		{
			// Admins keep every menu item visible.
			if (GVar.LoginUser.IsAdmin)
			{
				return;
			}

			SetMenuItemsAuth(mainMenu.Items, mainMenu);
		}

		/// <summary>
		/// 툴바에 메뉴 불러오기 (창 처음 생성될 때, 저장 후 실행될 때) 
		/// </summary>
		private void LoadToolbarMenu()
		{
			// The list starts empty, so this method always uses the default list from
			// MakeDefaultShowItemList.
			string showItemList = string.Empty;
			if (showItemList.Length <= 0)
			{
				showItemList = MakeDefaultShowItemList();
				// Drops a trailing ";" if present, since only the last character passes through
				// Replace. The default list ends in "btnmnuClose", so it passes unchanged.
				showItemList = showItemList.Substring(0, showItemList.Length - 1) + (showItemList.Substring(showItemList.Length - 1, 1)).Replace(";", "");
			}

			// For example, "btnmnuDailyReport;separator;btnmnuClose" gives three entries: two
			// buttons with a separator between them.
			string[] showItems = showItemList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

			if (mainToolBar.Items.Count > 0)
			{
				// Clearing first lets SaveWindowHandler call this again without duplicating
				// buttons.
				mainToolBar.Items.Clear();
			}

			for (int i = 0; i < showItems.Length; i++)
			{
				MakeToolbarButton(mainMenu.Items, showItems[i]);
			}
		}

		public string MakeDefaultShowItemList()
		{
			string showItemList = string.Empty;
			showItemList += "btn" + mnuDailyReport.Name + ";";
			showItemList += @"separator;";
			showItemList += "btn" + mnuClose.Name;
			return showItemList;
		}

		/// <summary>
		/// Searches the menu tree depth-first for a visible leaf whose name, prefixed with "btn",
		/// matches; submenus are searched recursively, and collapsed items and their subtrees are
		/// skipped.
		/// </summary>
		private void MakeToolbarButton(ItemCollection _items, string _btnName)
		{
			MenuItem menuItem = null;

			if (_btnName == "separator")
			{
				var newSeparator = new Separator();
				newSeparator.Background = new SolidColorBrush(Color.FromRgb(112, 112, 112));
				newSeparator.Width = 1;
				// The separator spans the full toolbar height.
				newSeparator.Height = mainToolBar.Height;

				mainToolBar.Items.Add(newSeparator);
			}
			else
			{
				foreach (Control fItem in _items)
				{
					menuItem = fItem as MenuItem;

					if (menuItem != null && fItem.Visibility == Visibility.Visible)
					{
						if (menuItem.HasItems)
						{
							MakeToolbarButton(menuItem.Items, _btnName);
						}
						else
						{
							if ("btn" + menuItem.Name == _btnName)
							{
								Button newToolbarItem = CreateToolbarButton(menuItem);
								mainToolBar.Items.Add(newToolbarItem);
								// MainToolBarItem_Click maps the button back to its menu item by
								// name.
								newToolbarItem.Click += new RoutedEventHandler(MainToolBarItem_Click);
							}
						}
					}
				}
			}
		}

		private Button CreateToolbarButton(MenuItem _item)
		{
			Button newToolbarItem = new Button();
			newToolbarItem.Name = "btn" + _item.Name;
			// The Tag is copied, so the button carries the same form key as its menu item.
			newToolbarItem.Tag = _item.Tag;

			StackPanel sp = new StackPanel();

			string sIconFileName = string.Empty;
			if (_item.Icon != null)
			{
				// Takes the last segment of the icon image's source URI as the file name.
				string[] arrValue = ((System.Windows.Controls.Image)_item.Icon).Source.ToString().Split('/');

				sIconFileName = arrValue[arrValue.Length - 1];
			}

			if (sIconFileName != String.Empty)
			{
				// Swaps the 16-pixel icon file for a 32-pixel one by replacing "16" with "32", so
				// "report_16.png" becomes "report_32.png"; the result is loaded from /Images.
				sIconFileName = sIconFileName.Replace("16", "32");
			}
			Image newIcon = null;
			Uri bitImageUri = null;
			if (sIconFileName != string.Empty)
			{
				bitImageUri = new Uri("/Images/" + sIconFileName, UriKind.Relative);
			}

			newIcon = new Image();
			if (bitImageUri != null)
			{
				newIcon.Source = new BitmapImage(bitImageUri);
			}
			else
			{
				// A generic icon is used when the menu item has none.
				newIcon.Source = new BitmapImage(new Uri("/Images/메뉴1_32.png", UriKind.Relative));
			}

			// The close item always gets the close icon.
			if (_item.Name == "mnuClose")
			{
				newIcon.Source = new BitmapImage(new Uri("/Images/닫기_32.png", UriKind.Relative));
			}


			newIcon.VerticalAlignment = VerticalAlignment.Center;
			newIcon.Width = 32;
			newIcon.Height = 32;

			TextBlock newLabel = new TextBlock();
			newLabel.HorizontalAlignment = HorizontalAlignment.Center;

			if (menuItemsAlias.ContainsKey(_item.Name) && menuItemsAlias[_item.Name] != string.Empty)
			{
				newLabel.Text = menuItemsAlias[_item.Name];
			}
			else
			{
				newLabel.Text = _item.Header.ToString();
			}

			sp.Children.Add(newIcon);
			sp.Children.Add(newLabel);
			newToolbarItem.Content = sp;
			return newToolbarItem;
		}

		#region 메뉴에 대해 인증 여부 미리 체크
		/// <summary>
		/// 메뉴 아이템에 대해 인증 여부 미리 체크
		/// </summary>
		private void SetMenuItemsAuth(ItemCollection _items, object _parentItem)
		{
			// Walks the menu recursively: leaf items whose Tag names a form are collapsed when the
			// user lacks VIEW_OR_USE rights, while items with no Tag, an empty Tag or
			// "OptionsWindow" stay visible. Submenus are processed before their parent is judged,
			// so a submenu emptied by this pass is collapsed too.
			MenuItem mnuItem;
			foreach (object item in _items)
			{
				mnuItem = (Control)item as MenuItem;

				if (mnuItem != null)
				{
					if (mnuItem.HasItems)
					{
						SetMenuItemsAuth(mnuItem.Items, mnuItem);
					}
					else
					{
						if (mnuItem.Tag != null)
						{
							string sFormName = mnuItem.Tag.ToString();

							if (sFormName != "OptionsWindow" && sFormName != string.Empty)
							{
								if (GVar.Auth.GetValue(mnuItem.Tag.ToString(), AuthorityType.VIEW_OR_USE, false, true) == false)
								{
									mnuItem.Visibility = Visibility.Collapsed;
								}
							}
						}
					}
				}
			}

			// The separator and empty-submenu cleanup applies only to submenus, not to the
			// top-level menu bar.
			if (_parentItem is MenuItem)
			{
				bool bSubItems = false;
				Control preControl = null;
				// preControl tracks the last kept separator or visible item, and hidden items
				// don't update it. So a separator that follows another kept separator with only
				// hidden items between them is collapsed: separator, hidden item, separator
				// collapses the second separator.
				foreach (Control control in _items)
				{
					if (control is Separator)
					{
						if (preControl != null && preControl is Separator && control is Separator)
						{
							control.Visibility = Visibility.Collapsed;
						}
						else
						{
							preControl = control;
						}

						continue;
					}

					mnuItem = control as MenuItem;
					if (mnuItem != null && mnuItem.Visibility == Visibility.Visible)
					{
						bSubItems = true;
						preControl = control;
					}
				}
				// A submenu with no visible menu items is collapsed, even if separators remain.
				if (!bSubItems)
					((MenuItem)_parentItem).Visibility = Visibility.Collapsed;
			}
		}

		#endregion

		/// <summary>
		/// 상단 상태정보 표시자 새로고침
		/// </summary>
		private void RefreshStatus()
		{
			var lastPos = GVar.Db.DbHost.LastIndexOf('.');
			var hostString = GVar.Db.DbHost;

			if (lastPos >= 0)
				hostString = hostString.Substring(lastPos + 1);

			txtHost.Text = string.Format("MJ DB {0}", hostString);
			txtDbUser.Text = GVar.Db.DbUser;

			txtLoginID.Text = string.Format("[{0}] {1}", GVar.LoginUser.UserCode, GVar.LoginUser.UserID);
			txtLoginName.Text = GVar.LoginUser.UserName;
		}

		/// <summary>
		/// 등공적 인증 여부에 따른 분류 / 정보 표시 ..
		/// </summary>
		public void RefreshRegistedDesign()
		{
			//체험판
			if (GVar.License.IsDemoUser)
			{
				// Demo users get a prefix, and the empty-name fallback below is skipped.
				txtCompanyName.Text = "[체험판]" + GVar.LoginUser.OfficeName;
				return;
			}

			//정품
			txtCompanyName.Text = GVar.LoginUser.OfficeName;

			// Fallback label when the office name is empty.
			if (txtCompanyName.Text == string.Empty)
			{
				txtCompanyName.Text = "정품";
			}
		}

		private void ShowRegistrationWindow(int _appID)
		{
		}

		/// <summary>
		/// 윈도우 창이 나타난 이후에 할일..
		/// </summary>
		private void DoWindowContentRendered()
		{
			//일일보고 창 띄우기..
			ControlsUtil.PerformClick(mnuDailyReport);

			// With more than one tab open, the last tab is activated after a 500 ms delay; the
			// timer stops on its first tick, so this runs once.
			if (dockManager.LayoutRoot.HasVisibleItems)
			{
				var group = dockManager.GetItem("BaseDocumentGroup") as DocumentGroup;
				if (group != null && group.GetChildrenCount() > 1)
				{
					DispatcherTimer timer = new DispatcherTimer();
					timer.Interval = TimeSpan.FromMilliseconds(500);
					timer.Start();
					timer.Tick += (sender2, args) =>
						{
							timer.Stop();
							if (group.Items[group.Items.Count - 1].IsActive == false)
							{
								dockManager.DockController.Activate(group.Items[group.Items.Count - 1]);
							}
						};
				}
			}

			// The periodic status checks start only after the window has rendered.
			SetMELSAVIATimer();
		}

		/// <summary>
		/// 윈도우 창 닫아도 되는지 확인..
		/// </summary>
		/// <returns></returns>
		public bool DoWindowClosing()
		{
			// Closes any leftover loading dialog before closing the child windows.
			if (LoadingDialog != null)
				LoadingDialog.Close();

			// 저장된 정보를 통한 창 닫기
			if (!CloseAllWindows())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// 모든창들을 닫는다.
		/// </summary>
		private void CloseWindowsFromBackupWindow()
		{
			CloseAllWindows();
		}

		/// <summary>
		/// 모든 창 닫기 (MainWindow 제외)
		/// </summary>
		/// <returns></returns>
		private bool CloseAllWindows()
		{
			// Closes document panels one by one; the first panel that refuses stops the loop and
			// returns false, and panels closed before it stay closed.
			foreach (var item in dockManager.GetItems())
			{
				var documentItem = item as DocumentPanel;

				if (documentItem != null)
				{
					if (dockManager.DockController.Close(documentItem) == false)
					{
						return false;
					}
				}
			}

			// Then closes every other window, except windows tagged "MsgBackupWindow" and windows
			// of this window's own type.
			foreach (Window childWindow in Application.Current.Windows)
			{
				if (childWindow.GetType() != GetType())
				{
					if (childWindow.Tag == null)
					{
						childWindow.Close();
					}
					else if (childWindow.Tag.ToString() != "MsgBackupWindow")
					{
						childWindow.Close();
					}
				}
			}

			return true;
		}

		/// <summary>
		/// 로딩창 보여주기
		/// </summary>
		private void ShowLoadingDialog()
		{
			// Owned by Application.Current.MainWindow, which Window_Loaded sets to this window.
			LoadingDialog = new WaitDialog(Application.Current.MainWindow, "로딩중...");
		}

		/// <summary>
		/// 메뉴 이벤트 발생 강제로 시키기
		/// </summary>
		/// <param name="_mnu"></param>
		[Obsolete("사용 중단 되었으니, ControlsUtil.PerformClick()을 사용해주세요.", false)]
		private void PerformClick(MenuItem _mnu)
		{
			_mnu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
		}
		
		
		#endregion private

		#region 도킹 창 관련된 public 

		/// <summary>
		/// MdiChild 를 띄워준다.
		/// </summary>
		/// <param name="_control">MdiChild에 상속받은 클래스(혹은 UserControl)</param>
		/// <returns></returns>
		public MdiChildCommon MdiChildShow(MdiChildCommon _control)
		{
			// The one- and two-argument overloads close any open loading dialog and show a new
			// one. The three-argument overload doesn't; it closes the dialog only when it reuses
			// an existing panel.
			if (LoadingDialog != null)
				LoadingDialog.Close();
			
			ShowLoadingDialog();

			return MdiChildShow(_control, false, false);			
		}

		/// <summary>
		/// MdiChild 를 띄워준다.
		/// </summary>
		/// <param name="_control">MdiChild에 상속받은 클래스(혹은 UserControl)</param>
		/// <param name="_allowMultiInstance">여러개의 창을 띄울 수 있나.</param>
		/// <returns></returns>
		public MdiChildCommon MdiChildShow(MdiChildCommon _control, bool _allowMultiInstance)
		{
			if (LoadingDialog != null)
				LoadingDialog.Close();
			ShowLoadingDialog();

			return MdiChildShow(_control, _allowMultiInstance, false);	
		}

		/// <summary>
		///  MdiChild 를 띄워준다.
		/// </summary>
		/// <param name="_control">MdiChild에 상속받은 클래스(혹은 UserControl)</param>
		/// <param name="_allowMultiInstance">여러개의 창을 띄울 수 있나.</param>
		/// <param name="_isInsertTab">true 는 열린 창 탭 뒤에 추가, falst = 탭 마지막 위치에 생성</param>
		/// <returns></returns>
		public MdiChildCommon MdiChildShow(MdiChildCommon _control, bool _allowMultiInstance, bool _isInsertTab)
		{
			DocumentGroup ownerMdiGroup = null;
			// The key for duplicate detection and lookup is the type name, "_", then the control
			// Name, so a control with an empty Name gives "DailyReportUC_". GetPanelByTagName and
			// MdiChildClose build the same key.
			string controlName = string.Format("{0}_{1}", _control.GetType().Name, _control.Name);	// Second Kye (group 사용시 수행됨);

			if (dockManager.DecomposedItems.Count > 0)
			{
				// Decomposed items held by the dock manager are discarded before each show.
				dockManager.DecomposedItems.Clear();
			}

			if (dockManager.LayoutRoot.HasVisibleItems)
			{
				try
				{
					// New panels go into the group of the active item; if there is no active item,
					// or its parent cast to DocumentGroup throws, BaseDocumentGroup is used.
					if (dockManager.DockController.ActiveItem == null)
					{
						ownerMdiGroup = dockManager.GetItem("BaseDocumentGroup") as DocumentGroup;						
					}
					else
					{
						ownerMdiGroup = (DocumentGroup)dockManager.DockController.ActiveItem.Parent;
					}
				}
				catch
				{
					ownerMdiGroup = dockManager.GetItem("BaseDocumentGroup") as DocumentGroup;
				}
			}

			// Creates the base group when the layout has no visible items or no base group exists.
			if (ownerMdiGroup == null)
			{
				ownerMdiGroup = new DocumentGroup();
				ownerMdiGroup.Name = "BaseDocumentGroup";
				ownerMdiGroup.TabContentCacheMode = TabContentCacheMode.CacheTabsOnSelecting;
				ownerMdiGroup.ClosePageButtonShowMode = ClosePageButtonShowMode.InActiveTabPageAndTabControlHeader;

				dockManager.LayoutRoot.Add(ownerMdiGroup);
			}

			if (_allowMultiInstance == false)
			{
				// When multiple instances are not allowed, an existing panel with the same key is
				// activated and its content is returned in place of the new control.
				DocumentPanel document = dockManager.GetItem(controlName) as DocumentPanel;
				if (document != null)
				{
					dockManager.DockController.Activate(document);

					if (LoadingDialog != null)
						LoadingDialog.Close();

					return document.Content as MdiChildCommon;
				}
			}

			// Create Document Panel
			DocumentPanel documentPanel = new DocumentPanel();
			documentPanel.Content = _control;
			documentPanel.Name = controlName;
			documentPanel.Caption = _control.Title;

			if (_isInsertTab == false)
			{
				ownerMdiGroup.Add(documentPanel);
			}

			else
			{
				// Inserts right after the selected tab, so a selected index of 2 places the new
				// panel at index 3.
				ownerMdiGroup.Insert(ownerMdiGroup.SelectedTabIndex + 1, documentPanel);
			}

			// Gives the control its hosting panel and this window before the panel is activated.
			_control.SetPanel(documentPanel, this);
			dockManager.DockController.Activate(documentPanel);

			return _control;
		}

		/// <summary>
		/// 열려진 Mdic 창 중에서 세션값으로 해서 가져온다. = 이미 띄워진 창 체크용
		/// </summary>
		/// <param name="_newUC"></param>
		/// <param name="_bAct">true면 기존 창 앞으로 가져옴. false면 안 가져옴. default = true;</param>
		/// <returns></returns>
		public MdiChildCommon GetPanelByTagName(MdiChildCommon _newUC, bool _bAct = true)
		{
			// Builds the same type-name-plus-Name key that MdiChildShow uses.
			return GetPanelByTagName(string.Format("{0}_{1}", _newUC.GetType().Name, _newUC.Name), _bAct);
		}

		/// <summary>
		/// 열려진 Mdic 창 중에서 세션값으로 해서 가져온다. = 이미 띄워진 창 체크용. class Name + "_" + UserConrol Name 으로 체크
		/// </summary>
		/// <param name="_sControlKeyName"></param>
		/// <param name="_bAct">true면 기존 창 앞으로 가져옴. false면 안 가져옴. default = true;</param>
		/// <returns></returns>
		public MdiChildCommon GetPanelByTagName(string _sControlKeyName, bool _bAct = true)
		{
			MdiChildCommon retValue = null;
			DocumentPanel document = dockManager.GetItem(_sControlKeyName) as DocumentPanel;

			if (document != null)
			{
				if (_bAct)
				{
					dockManager.DockController.Activate(document);
				}

				retValue = (MdiChildCommon)document.Control;
			}
			else
			{
				retValue = null;
			}

			return retValue;
		}


		/// <summary>
		/// 창 닫기
		/// </summary>
		public void MdiChildClose(MdiChildCommon _newUC)
		{
			MdiChildClose(string.Format("{0}_{1}", _newUC.GetType().Name, _newUC.Name));
		}

		/// <summary>
		///  창 닫기
		/// </summary>
		public void MdiChildClose(string _ucKeyName)
		{
			// Passes false, so closing does not first bring the panel to the front.
			MdiChildCommon oChild = GetPanelByTagName(_ucKeyName, false);
			if (oChild != null)
				oChild.Close();
		}
		#endregion

		/// <summary>
		///  타이머 생성부분
		///  수집중, 매출동기화 실행중 체크
		/// </summary>
		private void SetMELSAVIATimer()
		{
			// Polls collection and sync status every 10 seconds.
			m_tmr = new DispatcherTimer();
			m_tmr.Interval = TimeSpan.FromMilliseconds(10000);
			m_tmr.Tick += tmr_Tick;
			m_tmr.Start();
		}

		void tmr_Tick(object sender, EventArgs e)
		{
			// The timer is stopped during the checks, which make database calls on the UI thread,
			// so the next interval counts from when they finish.
			m_tmr.Stop();
			CheckCollect();
			CheckSync();
			m_tmr.Start();
		}

		/// <summary>
		///  수집중 체크
		/// </summary>
		private void CheckCollect()
		{
			bool bRst = false;

			string sDBHost = string.Empty;
			string sDBName = string.Empty;
			string sDBUser = string.Empty;
			string sDBPwd = string.Empty;
			sDBHost = GVar.Db.DbHost;
			sDBName = GVar.Db.DbName;
			// Collection status is checked over a separate connection as the "_m2" user; for
			// example, "shop_m1" becomes "shop_m2". The password is read from settings and
			// decrypted first.
			sDBUser = GVar.Db.DbUser.Replace("_m1", "_m2");
			Database myDb = new DbMySQL();
			sDBPwd = Settings.Default.DbPasswordM2;
			sDBPwd = Crypto.DecryptAES128(sDBPwd, GVar.CRYPT_KEY);

			if (myDb.OpenDB(sDBHost, sDBName, sDBUser, sDBPwd, true, ";allow user variables=true;CharSet=utf8;default command timeout=3600;"))
			{
				// More than one connected user for that account is taken to mean the collector is
				// running; a failed connection counts as not running.
				if (myDb.GetConnectUsersCount(0, false) > 1)
				{
					bRst = true;
				}
				// The check connection is closed on every tick.
				myDb.CloseDB(true);
			}

			if (bRst == true)
			{
				txtMELSAVIA.Text = "고도몰 실시간 수집중...";

				txtMELSAVIA.Foreground = Brushes.Blue;
				m_bMELSAVIAColYn = true;
			}
			else
			{
				txtMELSAVIA.Text = "고도몰 실시간 미수집중...";
				txtMELSAVIA.Foreground = Brushes.Red;
				m_bMELSAVIAColYn = false;
			}
		}


		/// <summary>
		///  매출동기화 실행중 체크
		/// </summary>
		private void CheckSync()
		{
			string strSQL = string.Empty;
			DataTable dt = null;
			strSQL = "SELECT optvalue FROM options AS a WHERE a.optname = '현동자동수집주문동기화여부'";
			dt = GVar.Db.GetDataTable(strSQL, true, true);
			// A failed query counts as not running.
			if (dt == null)
			{
				txtMELSAVIASync.Text = "매출동기화 미실행";
				txtMELSAVIASync.Foreground = Brushes.Red;
				m_bMELSAVIASyncYn = false;
				return;
			}
			if (dt.Rows.Count == 0)
			{
				// A missing option row is created with '0', so the indicator's UPDATE later has a
				// row to change.
				GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('현동자동수집주문동기화여부', '0')");
				txtMELSAVIASync.Text = "매출동기화 미실행";
				txtMELSAVIASync.Foreground = Brushes.Red;
				m_bMELSAVIASyncYn = false;
				return;
			}
			// '0' means stopped; any other value counts as running.
			if (dt.Rows[0]["optvalue"].ToString() == "0")
			{
				txtMELSAVIASync.Text = "매출동기화 미실행";
				txtMELSAVIASync.Foreground = Brushes.Red;
				m_bMELSAVIASyncYn = false;
				return;
			}
			txtMELSAVIASync.Text = "매출동기화 실행";
			txtMELSAVIASync.Foreground = Brushes.Blue;
			m_bMELSAVIASyncYn = true;
		}
	}
}
