/*
 * Starts the WPF application: it sets per-monitor DPI awareness, reads the command line into
 * culture, theme and a file argument, and then hands that argument to a CurrentApp check that can
 * end startup. Only when that check passes are the theme hook, jump list and settings set up and
 * MainWindow shown with the argument stored in argName. The static properties filled in OnStartup
 * (WorkPath, StoreApp, DarkMode, AutoMode) are read later by SendToFile and AboutDlg. OnExit
 * closes the CurrentApp and frees the theme hook.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using ControlLibrary;
using ImageSpotDiff.Properties;

namespace ImageSpotDiff
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string AppID = "MelvoLia.ImageSpotDiff.v1"; // for Jumplist
        /// <summary>
        /// Key handed to CurrentApp.CheckCurrent, together with the collected file argument.
        /// </summary>
        private const string MxKey = "MELVOLIA.ImageSpotDiff";
        /// <summary>
        /// Prefix used by ArgumentSplit on the incoming arguments, and the protocol written into
        /// the store data by SendToFile.
        /// </summary>
        private const string ArgsURL = "imagespotdiff-args:";

        public static string argName { get; private set; } = string.Empty;

        public static string WorkPath { get; private set; } = string.Empty;
        /// <summary>
        /// Built from WorkPath on every read, so it is empty-based until OnStartup has set
        /// WorkPath.
        /// </summary>
        public static string ModuleIcon { get { return Path.Combine(WorkPath, "ModuleIcon.ico"); } }
        public static bool StoreApp { get; private set; } = false; // for Microsoft Store app
        public static bool DarkMode { get; private set; } = true;
        public static bool AutoMode { get; private set; } = false;


        public static VersionInfo VerInfo { get; private set; } = new VersionInfo(Assembly.GetExecutingAssembly());
        private CurrentApp _currentApp = new CurrentApp();


        protected override void OnStartup(StartupEventArgs e)
        {
            Win32API.SetProcessDpiAwarenessContext(Win32API.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);

            base.OnStartup(e);

            var args = Environment.GetCommandLineArgs();
            // args[0] is the executable path; the call reports store installation and gives the
            // path that WorkPath is resolved from.
            StoreApp = Libs.GetStoreLocal(args[0], "21568A.JalveZo.93315CB9C64E", out string execPath);

            WorkPath = AssemblyData.GetFilePath(Assembly.GetExecutingAssembly(), execPath);
            string culture = string.Empty;
            bool doc = false;
            // saveArg starts with whatever ArgumentSplit pulls out of the arguments, and the loop
            // below then adds to it or replaces it.
            var argsStr = Libs.ArgumentSplit(e.Args, ArgsURL, out string saveArg);

            foreach (var arg in argsStr)
            {
                // Switches are matched case-insensitively, and for the theme switches the last one
                // wins; /auto also clears DarkMode.
                switch (arg.ToLower())
                {
                    case "/ja": culture = "ja-JP"; continue;
                    case "/en": culture = "en-US"; continue;
                    case "/doc": doc = true; continue;
                    case "/auto": App.AutoMode = true; App.DarkMode = false; continue;
                    case "/dark": App.AutoMode = false; App.DarkMode = true; continue;
                    case "/light": App.AutoMode = false; App.DarkMode = false; continue;
                    default:
                        // After /doc, only the next argument is looked at: an existing file
                        // replaces saveArg, and in every case the flag is cleared.
                        if (doc)
                        {
                            if (File.Exists(arg))
                            {
                                saveArg = arg;
                            }
                            doc = false;
                        }
                        else
                        {
                            if (File.Exists(arg))
                            {
                                // Existing files are joined with a trailing '*', so a.png then
                                // b.png adds "a.png*b.png*".
                                saveArg += arg + "*";
                            }
                            else
                            {
                                // A non-file argument replaces saveArg entirely and drops any
                                // files gathered before it.
                                saveArg = arg;
                            }
                        }
                        break;
                }
            }

            // An empty culture string is passed through when neither /ja nor /en was given.
            ImageSpotDiff.Properties.Resources.Culture = Lang.SetCultureInfo(culture);

            if (App.StoreApp)
            {
                // copy ModuleIcon
                Libs.CopyModuleIcon(ModuleIcon, "pack://application:,,,/Resources/ImageSpot.ico", false);
            }

            // When the check fails, startup stops here, before the theme hook, jump list, settings
            // and window are set up.
            if (!_currentApp.CheckCurrent(MxKey, saveArg, true))
            {
                Shutdown();
                return;
            }

            ColorTheme.DllHook(DarkMode, AutoMode);
            JumpAPI.CreateJumpList(AppID);

            Settings.Default.LoadSetting();
            App.argName = saveArg;
            var mainWin = new MainWindow();
            mainWin.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _currentApp.Close();
            ColorTheme.DllFree();
            base.OnExit(e);
        }

        // [送る]にショートカットとバッチファイルを作成する
        public static void SendToFile(bool del, Window win)
        {
            Libs.ShortData lib = new()
            {
                appName = ImageSpotDiff.Properties.Resources.AppName,
                linkFile = $"{ImageSpotDiff.Properties.Resources.AppName}.lnk",
                batchFile = Path.Combine(WorkPath, "SendToBatch.cmd"),
                description = "SendTo Batch",
                argment = (AutoMode ? "/auto" : (DarkMode ? "/dark" : "/light"))
            };
            // 0x411 is the Windows locale identifier for Japanese.
            lib.japan = ImageSpotDiff.Properties.Resources.Culture.LCID == 0x411;
            lib.iconNo = 0;

            Libs.StoreData? store = null;
            // store stays null for non-store installs, so Libs.SendToFile receives no protocol
            // data.
            if (StoreApp)
            {
                store = new()
                {
                    protocol = ArgsURL,
                    moduleIcon = ModuleIcon,
                    files = "[%1*%2]",
                    cmd = ""
                };
            }

            Libs.SendToFile(lib, store, del, win);
        }

        public static void AboutDlg(nint hwnd, bool dark)
        {
            string url = (App.StoreApp)
                       ? "https://app-notes.example/article/ImageSpotDiff.html"
                       : "https://software-catalog.example/soft/winnt/art/se526671.html";
            // VerInfo is shared and static, so each call overwrites its title, URL, icon and theme
            // fields before the dialog is shown.
            VerInfo.Title = ImageSpotDiff.Properties.Resources.AppName + " Version " + VerInfo.VersionStr;
            VerInfo.VectorUrl = url;
            VerInfo.Copyright = "Copyright 2024-2026.";
            VerInfo.IconImage = new BitmapImage(new Uri(@"pack://application:,,,/Resources/ImageSpot.ico"));
            VerInfo.DarkMode = dark;
            VerInfo.AutoMode = App.AutoMode;

            AboutDialog about = new(VerInfo);
            about.Show3(hwnd, null);
        }
    }
}
