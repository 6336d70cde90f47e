/*
 * Stores the user settings and the recent-file list in an indented XML file named Setting.xml in
 * App.WorkPath, and reads them back into the shared instance returned by Default. SaveSetting
 * writes each value as a child of a Settings root and passes the recent-file list to WriteXmlMRU.
 * LoadSetting sets up MRUManage and copies the two sample images from beside the executable when
 * they are absent. It then hands the Settings element to GetSettings, which passes the MRUFiles
 * element on to ReadXmlMRU. Both public methods swallow exceptions, so a missing or malformed file
 * never reaches the caller.
 */
using ControlLibrary;
using System;
using System.IO;
using System.Xml;

namespace ImageSpotDiff.Properties
{
    /// <summary>
    /// データアクセスを提供
    /// </summary>
    internal sealed class Settings : ViewModelBase
    {
        /// <summary>設定ファイル名</summary>
        private const string _strFileName = "Setting.xml";
        
        /// <summary>MRU保有数</summary>
        private const int MRUCount = 20;

        /// <summary>
        /// Version number read from the file. It keeps its previous value, 0 at first, when no
        /// Version element is read, and LoadSetting resets Zoom while it is below 11.
        /// </summary>
        private int Version = 0;

        /// <summary>
        /// Single shared instance, created when the type is first used and returned by Default.
        /// </summary>
        private static Settings defaultInstance = new Settings();

        #region プロパティ

        public static Settings Default { get { return defaultInstance; } }

        /// <summary>画像1のファイルパス</summary>
        public string ImageSpot1 => Path.Combine(App.WorkPath, "ImageSpot1.gif");
        /// <summary>画像2のファイルパス</summary>
        public string ImageSpot2 => Path.Combine(App.WorkPath, "ImageSpot2.gif");

        /// <summary>ウィンドウ配置情報</summary>
        public string MainWindow { get; set; } = string.Empty;
        /// <summary>フォルダパス</summary>
        public string FolderPath { get; set; } = string.Empty;
        /// <summary>画像1</summary>
        public string ImageFile1 { get; set; } = string.Empty;
        /// <summary>画像2</summary>
        public string ImageFile2 { get; set; } = string.Empty;
        /// <summary>スクロールの時間間隔</summary>
        public double TimeSpan { get; set; } = 1.0;
        /// <summary>画像の拡大率</summary>
        public double Zoom { get; set; } = 5.0;

        /// <summary>最近使ったファイル一覧</summary>
        public MruManage MRUManage { get; private set; } = new MruManage(true);
        #endregion // プロパティ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Settings()
        {
        }

        /// <summary>
        /// ユーザー設定情報の保存
        /// </summary> 
        public void SaveSetting()
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            string strFullPath = Path.Combine(App.WorkPath, _strFileName);

            try
            {
                // XmlWriter.Create replaces an existing Setting.xml. Any exception, such as a
                // missing work folder, is swallowed by the empty catch below.
                using (XmlWriter writer = XmlWriter.Create(strFullPath, settings))
                {
                    writer.WriteStartElement("Settings");
                    // Records the application version so that a later LoadSetting can compare it
                    // against 11.
                    writer.WriteElementString("Version", string.Format("{0}", App.VerInfo.VersionNum));

                    writer.WriteElementString("MainWindow", this.MainWindow);
                    writer.WriteElementString("FolderPath", this.FolderPath);
                    writer.WriteElementString("ImageFile1", this.ImageFile1 ?? "");
                    writer.WriteElementString("ImageFile2", this.ImageFile2 ?? "");
                    // Written with two decimals, so 1.0 becomes "1.00" and 1.234 becomes "1.23".
                    // Zoom below uses the general format, so 5.0 becomes "5".
                    writer.WriteElementString("TimeSpan", string.Format("{0:F2}", this.TimeSpan));
                    writer.WriteElementString("Zoom", string.Format("{0}", this.Zoom));
                    // Written before the root is closed, so MRUFiles sits inside Settings, where
                    // GetSettings looks for it.
                    WriteXmlMRU(writer);
                    writer.WriteEndElement();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// MRUをファイルに書き込む
        /// </summary>
        /// <param name="writer">XMLライター</param>
        public void WriteXmlMRU(XmlWriter writer)
        {
            writer.WriteStartElement("MRUFiles");
            // Because count is incremented before the comparison, the loop stops right after the
            // 20th entry (count 21 > 20). An empty list writes an empty MRUFiles element.
            int count = 1;
            foreach (var mru in this.MRUManage.List)
            {
                writer.WriteElementString("File", mru.file);
                if (MRUCount < ++count)
                {
                    break;
                }
            }
            writer.WriteEndElement();
        }


        /// <summary>
        /// ユーザー設定情報の読み込み
        /// </summary>
        /// <remarks>アプリケーションのバージョンアップ時の互換性を考慮して。<br/>
        /// 読み込めなかった情報は、初期化される</remarks>
        public void LoadSetting()
        {
            // Called with the work path and MRUCount before ReadXmlMRU adds any entries read from
            // the file.
            this.MRUManage.Initialize(App.WorkPath, MRUCount, true);

            string strFullPath = Path.Combine(App.WorkPath, _strFileName);

            try
            {
                // A failed sample copy is ignored here, so the settings below are still read.
                try
                {
                    // The folder of the running executable, taken from the first command-line
                    // argument.
                    string strPath = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
                    // Copies only when the image is missing, so images already in the work folder
                    // are kept.
                    if (!File.Exists(this.ImageSpot1))
                    {
                        File.Copy(Path.Combine(strPath, "ImageSpot1.gif"), this.ImageSpot1, true);
                    }
                    if (!File.Exists(this.ImageSpot2))
                    {
                        File.Copy(Path.Combine(strPath, "ImageSpot2.gif"), this.ImageSpot2, true);
                    }
                }
                catch
                {
                }

                // Throws when Setting.xml does not exist, which ends in the outer catch.
                using (XmlReader reader = XmlReader.Create(strFullPath))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // The first element is the Settings root. GetSettings reads on through
                            // its closing tag, so the outer loop then reaches the end of the
                            // document.
                            GetSettings(reader);
                        }
                    }
                }
            }
            catch
            {
                // Any failure, such as a missing settings file or malformed XML, leaves the values
                // read so far and skips the version check.
                return;
            }

            // Applies when the file records a version below 11 or lacks a Version element. For
            // example, a file with Version 10 and Zoom 3 ends with Zoom 5.0.
            if (this.Version < 11)
            {
                this.Zoom = 5.0;
            }
        }

        /// <summary>
        /// ファイルから読み込んでプロパティに反映する
        /// </summary>
        /// <param name="reader">XMLリーダー</param>
        /// <remarks>
        /// 要素を探して読み込み、プロパティに反映する
        /// </remarks>
        private void GetSettings(XmlReader reader)
        {
            // Stops at </Settings>, or when the document ends without one.
            while (reader.Read())
            {
                // 要素の終わりElement
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Settings")
                {
                    break;
                }
                // 開始要素Element
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Names not listed fall through, and the loop keeps reading, so child elements
                    // of an unknown element are still matched by name.
                    switch (reader.Name)
                    {
                    case "Version":
                        // Each case passes the element text and the property's current value to
                        // Libs.CheckValue and stores its result.
                        this.Version = Libs.CheckValue(reader.ReadString(), this.Version);
                        break;
                    case "MainWindow":
                        this.MainWindow = Libs.CheckValue(reader.ReadString(), this.MainWindow);
                        break;
                    case "FolderPath":
                        this.FolderPath = Libs.CheckValue(reader.ReadString(), this.FolderPath);
                        break;
                    case "ImageFile1":
                        this.ImageFile1 = Libs.CheckValue(reader.ReadString(), this.ImageFile1);
                        break;
                    case "ImageFile2":
                        this.ImageFile2 = Libs.CheckValue(reader.ReadString(), this.ImageFile2);
                        break;
                    case "TimeSpan":
                        this.TimeSpan = Libs.CheckValue(reader.ReadString(), this.TimeSpan);
                        break;
                    case "Zoom":
                        this.Zoom = Libs.CheckValue(reader.ReadString(), this.Zoom);
                        break;
                    case "MRUFiles":
                        // ReadXmlMRU returns at </MRUFiles>, so this loop continues with the
                        // elements that follow it.
                        this.ReadXmlMRU(reader);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 取り込んだ情報をMRUに変換
        /// </summary>
        /// <param name="reader">XMLリーダー</param>
        private void ReadXmlMRU(XmlReader reader)
        {
            // Only File children are added, in document order. Without the stop at </MRUFiles>,
            // the rest of the Settings element would be consumed here.
            while (reader.Read())
            {
                // 要素の終わりElement
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MRUFiles")
                {
                    break;
                }
                // 開始要素Element
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if ("File" == reader.Name)
                    {
                        this.MRUManage.Add(reader.ReadString());
                    }
                }
            }
        }
    }
}
