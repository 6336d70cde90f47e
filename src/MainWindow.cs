/*
 * Shows two images side by side so a user can spot their differences. Files can come from saved
 * settings, the command line, drag and drop, the open dialog, the recent-files menu or WM_COPYDATA
 * messages, and all of them go through OpenFiles and Display, which use _activeLeft to pick the
 * target pane and then flip it. The slider value is turned into a zoom factor applied to per-image
 * ScaleTransforms, and each canvas is resized to the transformed bounds so its scroll viewer gets
 * the right extent. When linked, scrolling and zoom are mirrored between the panes. Comparison
 * first checks MD5 hashes of the two recorded files and, only if they differ, starts a timer that
 * swaps the two images back and forth.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ControlLibrary;
using Microsoft.Win32;

namespace ImageSpotDiff;

/// <summary>
/// MainWindow.xaml の相互作用ロジック
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Theme helper, applied in MainWindow_Loaded and switched by F6 when automatic theming is off.
    /// </summary>
    readonly ColorTheme _Theme = new();
    /// <summary>
    /// Current theme for the F6 toggle; MainWindow_Loaded copies it from _Theme.DarkMode so the
    /// first toggle flips the theme actually shown.
    /// </summary>
    bool _isDark = true;
    /// <summary>
    /// Each tick swaps the two panes' images; whether it is running also serves as the "comparison
    /// active" flag checked by OpenFiles, Display and Comparer.
    /// </summary>
    private readonly DispatcherTimer _timer = new();
    /// <summary>
    /// When true, a scroll change in one pane is copied to the other and zoom changes apply to both
    /// ScaleTransforms.
    /// </summary>
    bool _link = true;
    /// <summary>
    /// Pane for the next Display call, and the pane zoom affects when unlinked; Display flips it
    /// after each successful load, so two loads fill left, then right.
    /// </summary>
    bool _activeLeft = true;
    /// <summary>
    /// DPI scale captured at initialization; the wheel handler divides the current scale by it to
    /// get a ratio relative to startup.
    /// </summary>
    double _DpiScale = 1.0;
    /// <summary>
    /// Cached MD5 hex strings of the two image files, valid only while _md5Check is true.
    /// </summary>
    string _hashFile1 = string.Empty;
    string _hashFile2 = string.Empty;
    private ScaleTransform MyScale1;
    private ScaleTransform MyScale2;
    /// <summary>
    /// Last mouse position in window coordinates during a drag; each move scrolls by the difference
    /// from it and then replaces it.
    /// </summary>
    private Point MyPoint;
    /// <summary>
    /// Cleared by every successful Display so FileCompare hashes the files again after any image
    /// changes.
    /// </summary>
    private bool _md5Check;
    string _FolderPath = string.Empty;
    /// <summary>
    /// Queried anew on each access, so it reflects the native window once it exists.
    /// </summary>
    nint Handle => new System.Windows.Interop.WindowInteropHelper(this).Handle;
    /// <summary>
    /// Item 7 of this menu is the recent-files submenu, used both by the constructor and by
    /// ShowContextMenu.
    /// </summary>
    ContextMenu? SystemMenu => Resources["systemMenu"] as ContextMenu;

    public MainWindow()
    {
        InitializeComponent();
        Loaded += MainWindow_Loaded;
        Title = Properties.Resources.AppName;
        MyInitialize();
        // Source, Tag and ToolTip move together, so each pane's Tag keeps describing the image it
        // currently shows; Comparer(false) restores tooltips from Tag.
        _timer.Tick += (s, e) =>
        {
            ImageSource imageSource = MyImage1.Source;
            object tag = MyImage1.Tag;
            object toolTip = MyImage1.ToolTip;
            MyImage1.Source = MyImage2.Source;
            MyImage1.Tag = MyImage2.Tag;
            MyImage1.ToolTip = MyImage2.ToolTip;
            MyImage2.Source = imageSource;
            MyImage2.Tag = tag;
            MyImage2.ToolTip = toolTip;
        };
        SourceInitialized += (s, e) =>
        {
            // If the saved position cannot be applied, the window is centred on the primary
            // screen. Its size is scaled by the display factor, e.g. screen width 1920,
            // ActualWidth 800, factor 1.5 gives x = (1920 - 1200) / 2 = 360.
            float dpi = DpiHelper.GetDisplayScaleFactor(Handle);    // モニターのDPIスケールを取得
            if (!Win32API.SetWindowPosition(Properties.Settings.Default.MainWindow, this, true, false))
            {
                Rect rc = Win32API.GetPrimaryScreen();
                int x = (int)(rc.Left + (rc.Width - ActualWidth * dpi) / 2);
                int y = (int)(rc.Top + (rc.Height - ActualHeight * dpi) / 2);
                _ = Win32API.SetWindowPos(Handle, 0, x, y, 0, 0, Win32API.SWP_NOSIZE | Win32API.SWP_NOZORDER | Win32API.SWP_NOACTIVATE);
            }
            // A window saved while minimized is reopened in the normal state.
            if (WindowState.Minimized == WindowState)
            {
                WindowState = WindowState.Normal;
            }
            ResizeMode = ResizeMode.CanResizeWithGrip;
        };
        // Position, last folder and comparison interval are written on closing; the image paths
        // and zoom were already stored in settings by Display and ScaleChange.
        Closing += (s, e) =>
        {
            Properties.Settings.Default.MainWindow = Win32API.GetWindowPosition(this);
            Properties.Settings.Default.FolderPath = _FolderPath;
            Properties.Settings.Default.TimeSpan = Convert.ToDouble(spnTime.MyValue);
            Properties.Settings.Default.SaveSetting();
        };
        Properties.Settings.Default.MRUManage.ClickEvent += MRUFile_Click;
        Properties.Settings.Default.MRUManage.OpenFileEvent += (s, e) => OpenFile();
        // Requires the systemMenu resource to exist and to hold a MenuItem at index 7.
        Properties.Settings.Default.MRUManage.SetMenu(((MenuItem)SystemMenu!.Items[7]).Items);   // MRUメニュー
    }

    #region スクロールバーDrag＆Drop
    private void Files_DragOver(object sender, DragEventArgs e)
    {
        // Only file drops are accepted; marking the event handled keeps the scroll viewer from
        // replacing the effect.
        if (!e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effects = DragDropEffects.None;
        }
        else
        {
            e.Effects = DragDropEffects.Copy;
        }
        e.Handled = true;
    }
    private void Files_Drop(object sender, DragEventArgs e)
    {
        if (sender is not ScrollViewer target)
        {
            return;
        }
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] path)
        {
            return;
        }
        // The drop target decides the first pane: a drop on MyScroll1 starts at the left image,
        // any other starts at the right, and a second dropped file goes to the other pane.
        _activeLeft = "MyScroll1" == target.Name;
        OpenFiles(path);
    }

    #endregion

    /// <summary>
    /// 初期処理
    /// </summary>
    private void MyInitialize()
    {
        _DpiScale = Libs.GetDpi(Handle).DpiScaleX;
        #region 設定情報読み込み
        SliderScale.Value = Properties.Settings.Default.Zoom;
        // With no command-line argument, the last two images are restored, falling back to the
        // ImageSpot1/ImageSpot2 setting paths when a file no longer exists.
        if (string.IsNullOrEmpty(App.argName))
        {
            string FilePath1 = Properties.Settings.Default.ImageFile1;
            string FilePath2 = Properties.Settings.Default.ImageFile2;
            _FolderPath = Properties.Settings.Default.FolderPath;
            if (!File.Exists(FilePath1))
            {
                FilePath1 = Properties.Settings.Default.ImageSpot1;
            }
            if (!File.Exists(FilePath2))
            {
                FilePath2 = Properties.Settings.Default.ImageSpot2;
            }
            Display(FilePath1);
            Display(FilePath2);
        }
        else
        {
            // The argument may hold several paths joined by '*'; empty pieces are dropped, so
            // "a.png**b.png" gives two files.
            string[] rgFiles = App.argName.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
            OpenFiles(rgFiles);
        }
        spnTime.MyValue = Convert.ToDecimal(Properties.Settings.Default.TimeSpan);
        #endregion

        #region 各コントロールのイベントの登録
        // Handlers are attached after the initial images are loaded, so that loading does not run
        // them.
        SliderScale.ValueChanged += SliderScale_ValueChanged;
        SliderScale.MouseWheel += SliderScale_MouseWheel;
        // イメージ＆スクロールバー
        MyScroll1.ScrollChanged += MyScroll_ScrollChanged;
        MyScroll1.PreviewMouseWheel += MyScroll_PreviewMouseWheel;
        MyScroll2.ScrollChanged += MyScroll_ScrollChanged;
        MyScroll2.PreviewMouseWheel += MyScroll_PreviewMouseWheel;
        MyImage1.MouseLeftButtonDown += MyImage_MouseLeftButtonDown;
        MyImage1.MouseLeftButtonUp += MyImage_MouseLeftButtonUp;
        MyImage1.MouseMove += MyImage_MouseMove;
        MyImage1.MouseWheel += MyImage_MouseWheel;
        MyImage2.MouseLeftButtonDown += MyImage_MouseLeftButtonDown;
        MyImage2.MouseLeftButtonUp += MyImage_MouseLeftButtonUp;
        MyImage2.MouseMove += MyImage_MouseMove;
        MyImage2.MouseWheel += MyImage_MouseWheel;
        #endregion

        // ズーム変換Object
        MyScale1 = new ScaleTransform();
        MyScale2 = new ScaleTransform();
        // ズームの適用
        MyImage1.RenderTransform = MyScale1;
        MyImage2.RenderTransform = MyScale2;
        LinkButton();
    }

    /// <summary>
    /// マルチファイルオープン
    /// </summary>
    /// <param name="files"></param>
    void OpenFiles(string[] files)
    {
        // A running comparison must be stopped first; answering No cancels the whole batch without
        // loading anything.
        if (_timer.IsEnabled)
        {
            if (MessageBoxResult.No == MsgBox.Show(this, Properties.Resources.M_Stop, Properties.Resources.AppName,
                              MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                return;
            }
            // Stops the timer and restores tooltips; the check box is cleared to match, so Display
            // finds the timer stopped and does not ask again.
            Comparer(false);
            chkCmp.IsChecked = false;
        }
        // Only the first two files are loaded and the rest are ignored; an empty array loads
        // nothing.
        for (int i = 0; i < files.Length; i++)
        {
            Display(files[i]);
            if (1 == i)
            {
                break;
            }
        }
    }
    /// <summary>
    /// OnLoad makes EndInit decode the whole image, so the stream can be closed when the method
    /// returns without losing the pixels or keeping the file open.
    /// </summary>
    BitmapImage GetImage(string file)
    {
        BitmapImage bi = new();
        using FileStream fs = File.OpenRead(file);
        bi.BeginInit();
        bi.CacheOption = BitmapCacheOption.OnLoad;
        bi.StreamSource = fs;
        bi.EndInit();
        return bi;
    }
    void Display(string file)
    {
        // Builds the multi-line tooltip: full path, last-write date, size with thousands
        // separators (1234567 becomes "1,234,567 Byte"), then pixel width × height and bits per
        // pixel.
        string Tip(BitmapImage img)
        {
            System.IO.FileInfo fi = new(file);
            return string.Format("{0}\n{1}\n{2}\n", fi.FullName,
                string.Format("Date:{0: yyyy/MM/dd}", fi.LastWriteTime),
                string.Format("Size: {0:#,0} Byte", fi.Length)) + string.Format("{0:F0}{1}{2:F0} Pixel {3} bpp", img.PixelWidth, '×', img.PixelHeight, img.Format.BitsPerPixel);
        }
        // A missing file only shows a warning; _activeLeft is unchanged, so the next file goes to
        // the same pane.
        if (!File.Exists(file))
        {
            MsgBox.Show(this, $"{ControlLibrary.Properties.Resources.MR_E_NotF}\n{file}", Properties.Resources.AppName,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (_timer.IsEnabled)
        {
            if (MessageBoxResult.No == MsgBox.Show(this, Properties.Resources.M_Stop, Properties.Resources.AppName,
                              MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                return;
            }
            Comparer(false);
            chkCmp.IsChecked = false;
        }
        try
        {
            if (_activeLeft)
            {
                // GetImage runs before anything is assigned, so if it throws, the pane,
                // _activeLeft and the settings are left as they were.
                BitmapImage bitmapImage = GetImage(file);
                MyImage1.Source = bitmapImage;
                MyImage1.Tag = MyImage1.ToolTip = Tip(bitmapImage);
                _activeLeft = false;
                Properties.Settings.Default.ImageFile1 = file;
            }
            else
            {
                BitmapImage bitmapImage = GetImage(file);
                MyImage2.Source = bitmapImage;
                MyImage2.Tag = MyImage2.ToolTip = Tip(bitmapImage);
                _activeLeft = true;
                // Comparison becomes possible once a right-hand image has been loaded.
                chkCmp.IsEnabled = true;
                Properties.Settings.Default.ImageFile2 = file;
            }
            // The ImageSpot1/ImageSpot2 setting paths are kept out of the recent-files list.
            if (!file.Equals(Properties.Settings.Default.ImageSpot1) &&
                !file.Equals(Properties.Settings.Default.ImageSpot2))
            {
                Properties.Settings.Default.MRUManage.Update(file);
            }
            // Drops the cached hashes because one of the compared files has changed.
            _md5Check = false;
        }
        catch (Exception)
        {
            _ = MsgBox.Show(this, Properties.Resources.E_BatFile ?? string.Empty, Properties.Resources.AppName,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
    #region イメージ　ドラッグ＆ズーム
    /// <summary>
    /// Dragging pans the image under the cursor: moving the mouse 10 px left adds 10 to the
    /// horizontal offset. Positions are taken relative to the window, not the image, because the
    /// image itself moves as it scrolls. When linked, ScrollChanged then mirrors the move to the
    /// other pane.
    /// </summary>
    private void MyImage_MouseMove(object sender, MouseEventArgs e)
    {
        if (sender is not Image target)
        {
            return;
        }
        if (MouseButtonState.Pressed == e.LeftButton)
        {
            target.Cursor = Cursors.ScrollAll;
            Point point = e.GetPosition(this);
            double x = MyPoint.X - point.X;
            double y = MyPoint.Y - point.Y;
            if ("MyImage1" == target.Name)
            {
                x += MyScroll1.HorizontalOffset;
                y += MyScroll1.VerticalOffset;
                MyScroll1.ScrollToHorizontalOffset(x);
                MyScroll1.ScrollToVerticalOffset(y);
            }
            else
            {
                x += MyScroll2.HorizontalOffset;
                y += MyScroll2.VerticalOffset;
                MyScroll2.ScrollToHorizontalOffset(x);
                MyScroll2.ScrollToVerticalOffset(y);
            }
            MyPoint = point;
        }
    }
    private void MyImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Image target)
        {
            return;
        }
        // Releasing over an image makes that pane active for the next load and for unlinked zoom.
        _activeLeft = "MyImage1" == target.Name;
        target.ReleaseMouseCapture();
        target.Cursor = Cursors.Arrow;
    }
    /// <summary>
    /// Capturing the mouse keeps MouseMove events coming while the cursor leaves the image during a
    /// drag.
    /// </summary>
    private void MyImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Image target)
        {
            return;
        }
        MyPoint = e.GetPosition(this);
        target.CaptureMouse();
    }
    #endregion

    #region スクロールバー
    /// <summary>
    /// The inequality checks stop the echo: the mirrored pane raises its own ScrollChanged, which
    /// finds the offsets already equal and does nothing more.
    /// </summary>
    private void MyScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (!_link)
        {
            return;
        }
        if (sender is not ScrollViewer source)
        {
            return;
        }
        if ("MyScroll1" == source.Name)
        {
            if (MyScroll2.VerticalOffset != e.VerticalOffset)
            {
                MyScroll2.ScrollToVerticalOffset(e.VerticalOffset);
            }
            if (MyScroll2.HorizontalOffset != e.HorizontalOffset)
            {
                MyScroll2.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
        }
        else
        {
            if (MyScroll1.VerticalOffset != e.VerticalOffset)
            {
                MyScroll1.ScrollToVerticalOffset(e.VerticalOffset);
            }
            if (MyScroll1.HorizontalOffset != e.HorizontalOffset)
            {
                MyScroll1.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
        }
    }
    private void MyScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Passes the current-to-startup DPI ratio; when Libs.SVWheel reports it handled the wheel,
        // the event is marked handled so the image's bubbling MouseWheel handler does not also
        // zoom.
        if (Libs.SVWheel(sender as ScrollViewer, Libs.GetDpi(Handle).DpiScaleX / _DpiScale, this, e))
        {
            e.Handled = true;
        }
    }

    #endregion

    /// <summary>
    /// Runs only when the scroll viewer's preview handler left the event unhandled; it makes the
    /// pane under the cursor active, so unlinked zoom affects that image.
    /// </summary>
    private void MyImage_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (sender is not Image target)
        {
            return;
        }
        _activeLeft = "MyImage1" == target.Name;
        // A positive delta, wheel forward, zooms in.
        Zoom(0 < e.Delta);
    }
    private void SliderScale_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        Zoom(0 < e.Delta);
    }
    private void SliderScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        ScaleChange(e.NewValue);
    }

    /// <summary>
    /// The stored setting is the slider value, not the factor. Below 5 the factor is value × 0.2 +
    /// 0.1 (0 gives 0.1, 4 gives 0.9); from 5 up it is value − 4 (5 gives 1, 7 gives 3).
    /// </summary>
    private void ScaleChange(double value)
    {
        Rect rct;
        Properties.Settings.Default.Zoom = value;
        double zoom = (value < 5) ? value * 0.2 + 0.1 : value - 4; //倍率を算出
        lblZoom.Content = string.Format(Properties.Resources.M_Zoom, zoom);
        if (!_link)
        {
            if (_activeLeft)
            {
                MyScale1.ScaleX = MyScale1.ScaleY = zoom; //水平・垂直の倍率を変更
                // A RenderTransform does not change layout size, so the canvas is resized to the
                // scaled bounds to give the scroll viewer the zoomed extent.
                rct = MyScale1.TransformBounds(new Rect(MyImage1.RenderSize));
                MyCanvas1.Height = rct.Height;
                MyCanvas1.Width = rct.Width;
            }
            else
            {
                MyScale2.ScaleX = MyScale2.ScaleY = zoom; //水平・垂直の倍率を変更
                rct = MyScale2.TransformBounds(new Rect(MyImage2.RenderSize));
                MyCanvas2.Height = rct.Height;
                MyCanvas2.Width = rct.Width;
            }
        }
        else
        {
            // When linked, both panes get the same factor, so the two images stay at the same
            // scale.
            MyScale1.ScaleX = MyScale1.ScaleY = MyScale2.ScaleX = MyScale2.ScaleY = zoom; //水平・垂直の倍率を変更
            rct = MyScale1.TransformBounds(new Rect(MyImage1.RenderSize));
            MyCanvas1.Height = rct.Height;
            MyCanvas1.Width = rct.Width;
            rct = MyScale2.TransformBounds(new Rect(MyImage2.RenderSize));
            MyCanvas2.Height = rct.Height;
            MyCanvas2.Width = rct.Width;
        }
    }
    /// <summary>
    /// 画面初期表示完了時
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        #region テーマカラー設定
        _Theme.Setup(this, App.DarkMode, App.AutoMode);
        #endregion
        // Gives each canvas the image's unscaled size before the first ScaleChange.
        MyCanvas1.Width = MyImage1.ActualWidth;
        MyCanvas1.Height = MyImage1.ActualHeight;
        MyCanvas2.Width = MyImage2.ActualWidth;
        MyCanvas2.Height = MyImage2.ActualHeight;
        // ドットの補間モード変更
        RenderOptions.SetBitmapScalingMode(MyImage1, BitmapScalingMode.NearestNeighbor);
        RenderOptions.SetBitmapScalingMode(MyImage2, BitmapScalingMode.NearestNeighbor);
        // The hook delivers WM_COPYDATA file lists, the system-menu keys and theme change messages
        // to WndProc.
        System.Windows.Interop.HwndSource.FromHwnd(Handle).AddHook(WndProc);  // フック
        _isDark = _Theme.DarkMode;

        // Applies the restored zoom now that the images have their layout sizes.
        ScaleChange(SliderScale.Value);
        // After an even number of successful loads _activeLeft is back to true, meaning both panes
        // were filled since the last toggle.
        chkCmp.IsEnabled = _activeLeft;
    }

    #region ContextMenu
    private void Restores_Click(object sender, RoutedEventArgs e)
        => _ = Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, Win32API.SC_RESTORE, IntPtr.Zero);
    private void Move_Click(object sender, RoutedEventArgs e)
        => _ = Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, Win32API.SC_MOVE, IntPtr.Zero);
    private void Size_Click(object sender, RoutedEventArgs e)
        => _ = Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, Win32API.SC_SIZE, IntPtr.Zero);
    private void Minimum_Click(object sender, RoutedEventArgs e)
        => _ = Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, Win32API.SC_MINIMIZE, IntPtr.Zero);   // 最小化
    private void Maximum_Click(object sender, RoutedEventArgs e)
        => _ = Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, Win32API.SC_MAXIMIZE, IntPtr.Zero);   // 最大化
    private void Openfile_Click(object sender, RoutedEventArgs e) => OpenFile();                                   // ファイルオープン
    /// <summary>
    /// The recent-files manager passes the file path as the sender; the file is loaded into the
    /// active pane.
    /// </summary>
    private void MRUFile_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not string file)
        {
            return;
        }
        Display(file);
    }
    private void Version_Click(object sender, RoutedEventArgs e) => App.AboutDlg(Handle, _Theme.DarkMode);         // バージョン情報
    private void Close_Click(object sender, RoutedEventArgs e) => Close();                                          // 閉じる
    #endregion

    /// <summary>
    /// ContextMenu表示位置(事前準備)
    /// </summary>
    /// <param name="popupSize"></param>
    /// <param name="targetSize"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
    {
        /* 今回のウインドウは左上固定とする */
        return [new(new Point(0.0, 0.0), PopupPrimaryAxis.Vertical)];
    }
    /// <summary>
    /// ContextMenu開始位置設定
    /// </summary>
    private void ShowContextMenu()
    {
        // The menu's enabled items follow the window state. The recent-files submenu is rebuilt on
        // every opening and disabled when the list is empty.
        if (null == SystemMenu)
        {
            return;
        }
        SystemMenu.PlacementTarget = this;
        SystemMenu.Placement = PlacementMode.Custom;
        SystemMenu.CustomPopupPlacementCallback = placePopup;
        bool isMaximum = WindowState.Maximized == WindowState;
        ((MenuItem)SystemMenu.Items[0]).IsEnabled = isMaximum;      // 元に戻す
        ((MenuItem)SystemMenu.Items[1]).IsEnabled = !isMaximum;     // 移動
        ((MenuItem)SystemMenu.Items[2]).IsEnabled = !isMaximum;     // サイズ変更
        ((MenuItem)SystemMenu.Items[4]).IsEnabled = !isMaximum;     // 最大化
        ((MenuItem)SystemMenu.Items[6]).IsEnabled = true;           // バージョン情報
        MenuItem menu = (MenuItem)SystemMenu.Items[7];              // MRU
        menu.IsEnabled = 0 < Properties.Settings.Default.MRUManage.Count;
        menu.Items.Clear();
        Properties.Settings.Default.MRUManage.Update(menu.Items);   // MRUメニュー更新
        SystemMenu.IsOpen = true;
    }
    /// <summary>
    /// Keyboardを押したとき
    /// </summary>
    /// <param name="e"></param>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        //Altキー+Spaceキーならシステムメニュー表示
        if (ModifierKeys.Alt == Keyboard.Modifiers && Key.Space == e.SystemKey)
        {
            ShowContextMenu();
            e.Handled = true;
        }
        switch (e.Key)
        {
            case Key.O:     // Open file
                OpenFile();
                e.Handled = true;
                break;
            case Key.U: // Zoom UP
            case Key.D: // Zoom Down
                Zoom(Key.U == e.Key);
                e.Handled = true;
                break;
            case Key.S: // 画像比較を開始
            case Key.E: // 画像比較を終了
                // The check box is set before Comparer so that Comparer can clear it again if the
                // files are identical.
                chkCmp.IsChecked = Key.S == e.Key;
                Comparer(Key.S == e.Key);
                e.Handled = true;
                break;
            case Key.L: // 画像リンク
                // Toggles linking the same way as the link button; the event is not marked
                // handled.
                Button_Click(this, e);
                break;
            case Key.T:
                App.SendToFile(ModifierKeys.Control == Keyboard.Modifiers, this);
                e.Handled = true;
                break;
            case Key.F6:    // Theme
                // F6 is ignored while the theme follows the system, because WndProc would override
                // it.
                if (!App.AutoMode)
                {
                    _isDark = !_isDark;
                    _Theme.Setup(this, _isDark);
                }
                e.Handled = true;
                break;
        }
        base.OnKeyDown(e);
    }
    /// <summary>
    /// 拡大率の変更
    /// </summary>
    /// <param name="up"></param>
    private void Zoom(bool up)
    {
        if (up)
        {
            if (SliderScale.Value < SliderScale.Maximum)
            {
                SliderScale.Value += SliderScale.SmallChange;
            }
        }
        else
        {
            if (SliderScale.Minimum < SliderScale.Value)
            {
                SliderScale.Value -= SliderScale.SmallChange;
            }
        }
    }
    /// <summary>
    /// 画像比較
    /// </summary>
    /// <param name="start">true = 開始</param>
    private void Comparer(bool start)
    {
        // A start request while already running is ignored. Identical files show a message instead
        // of starting, and the check box is cleared.
        if (start)
        {
            if (_timer.IsEnabled)
            {
                return;
            }
            if (FileCompare())
            {
                _ = MsgBox.Show(this, Properties.Resources.M_Same, Properties.Resources.AppName,
                                         MessageBoxButton.OK, MessageBoxImage.Information);
                chkCmp.IsChecked = false;
                return;
            }
            // While swapping, the tooltips would show the wrong file, so both show a timer
            // message; the descriptions stay in Tag.
            MyImage1.ToolTip = MyImage2.ToolTip = Properties.Resources.M_Timer;
            spnTime.IsEnabled = lblTime.IsEnabled = false;
            double f = Convert.ToDouble(spnTime.MyValue);
            int second = (int)Math.Truncate(f);
            // The interval in seconds is split into whole seconds and milliseconds: 1.25 gives 1 s
            // and 250 ms.
            int msec = (int)((f % 1) * 1000);
            _timer.Interval = new TimeSpan(0, 0, 0, second, msec);
            _timer.Start();
        }
        else
        {
            if (!_timer.IsEnabled)
            {
                return;
            }
            _timer.Stop();
            MyImage1.ToolTip = MyImage1.Tag;
            MyImage2.ToolTip = MyImage2.Tag;
            spnTime.IsEnabled = lblTime.IsEnabled = true;
        }
    }
    [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "<保留中>")]
    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        // SystemMenuのキー割り当て
        Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
        switch (msg)
        {
            case Win32API.WM_COPYDATA:
                // Another process sends a '*'-joined path list, which is loaded just like
                // command-line arguments.
                string[] rgFiles = Win32API.ReceiveString(lParam).Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                OpenFiles(rgFiles);
                handled = true;
                break;
        }
        // Auto theme
        if (App.AutoMode && _Theme.CheckTheme(this, msg, lParam))
        {
            handled = true; // ダークモード処理
        }
        return IntPtr.Zero;
    }

    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not CheckBox target)
        {
            return;
        }
        // An indeterminate state counts as unchecked and stops the comparison.
        Comparer(target.IsChecked.GetValueOrDefault());
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // On relinking, the current zoom is applied to both panes again so their scales match;
        // scroll offsets stay apart until the next scroll.
        _link = !_link;
        LinkButton();
        if (_link)
        {
            ScaleChange(SliderScale.Value);
        }
    }

    private void LinkButton()
    {
        // Gives the button's bindings an object holding the Link or UnLink resource as pQue and
        // the matching tooltip text as pTip.
        btnLink.DataContext = new
        {
            pQue = _link ? FindResource("Link") : FindResource("UnLink"),
            pTip = _link ? Properties.Resources.T_Link : Properties.Resources.T_UnLink,
        };
    }

    private void OpenFile()
    {
        try
        {
            // A remembered folder that no longer exists is replaced by the user's Pictures folder.
            if (!Directory.Exists(_FolderPath))
            {
                _FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            OpenFileDialog dlg = new()
            {
                InitialDirectory = _FolderPath,
                Multiselect = true,
                Filter = "All Files|*.png;*.jpg;*.jpeg;*.gif;*.bmp|PNG Files(*.png)|*.png|JPEG Files(*.jpg;*.jpeg)|*.jpg;*.jpeg|GIF Files(*.gif)|*.gif|BMP Files(*.bmp)|*.bmp",
                Title = Properties.Resources.M_Files,
            };
            if (false == dlg.ShowDialog(this))
            {
                return;
            }
            // Only the first two selected files are used. The folder is taken from the first
            // selected file and saved even if the user declines to stop a running comparison; any
            // exception is swallowed.
            OpenFiles(dlg.FileNames);
            _FolderPath = Path.GetDirectoryName(dlg.FileName);
        }
        catch (Exception)
        {
        }
    }

    private bool FileCompare()
    {
        // Hashes are computed from the paths stored by Display and reused until another image is
        // loaded.
        if (!_md5Check)
        {
            _hashFile1 = GetFileMD5(Properties.Settings.Default.ImageFile1) ?? string.Empty;
            _hashFile2 = GetFileMD5(Properties.Settings.Default.ImageFile2) ?? string.Empty;
            _md5Check = true;
        }
        return _hashFile1 == _hashFile2;
    }

    private string? GetFileMD5(string file)
    {
        try
        {
            using FileStream stream = File.OpenRead(file);
            using MD5? md5 = MD5.Create();
            // Gives the MD5 digest as 32 uppercase hex characters without separators; any read or
            // hash error returns null instead.
            return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
        }
        catch (Exception)
        {
        }
        return null;
    }

}
