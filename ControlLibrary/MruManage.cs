using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ControlLibrary;

/// <summary>
/// 最近使ったファイル(MRU)の管理
/// </summary>
public class MruManage
{
    /// <summary>
    /// MRUの1項目
    /// </summary>
    public class MruItem
    {
        public string file = string.Empty;
    }

    private readonly bool _openItem;
    private string _path = string.Empty;
    private int _max;
    private bool _check;

    /// <summary>MRU一覧(新しい順)</summary>
    public List<MruItem> List { get; } = new();
    /// <summary>MRU件数</summary>
    public int Count => List.Count;

    /// <summary>MRUメニューのクリック(senderはファイルパス)</summary>
    public event RoutedEventHandler? ClickEvent;
    /// <summary>ファイルを開くメニューのクリック</summary>
    public event RoutedEventHandler? OpenFileEvent;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="openItem">メニューの最後に[ファイルを開く]を付ける</param>
    public MruManage(bool openItem)
    {
        _openItem = openItem;
    }

    /// <summary>
    /// 初期化(一覧を空にする)
    /// </summary>
    /// <param name="path">作業フォルダ(中のファイルは一覧に載せない)</param>
    /// <param name="max">最大件数</param>
    /// <param name="check">Addで存在しないファイルを除く</param>
    public void Initialize(string path, int max, bool check)
    {
        List.Clear();
        _path = path;
        _max = max;
        _check = check;
    }

    /// <summary>
    /// 設定ファイルの順に末尾へ追加する
    /// </summary>
    public void Add(string file)
    {
        if (string.IsNullOrEmpty(file) || _max <= List.Count || 0 <= IndexOf(file) || InWorkFolder(file) || (_check && !File.Exists(file)))
        {
            return;
        }
        List.Add(new MruItem { file = file });
    }

    /// <summary>
    /// 先頭へ移動(追加)する
    /// </summary>
    public void Update(string file)
    {
        if (InWorkFolder(file))
        {
            return;
        }
        int index = IndexOf(file);
        if (0 <= index)
        {
            List.RemoveAt(index);
        }
        List.Insert(0, new MruItem { file = file });
        if (_max < List.Count)
        {
            List.RemoveRange(_max, List.Count - _max);
        }
    }

    /// <summary>
    /// メニューを作成する
    /// </summary>
    public void SetMenu(ItemCollection items)
    {
        items.Clear();
        Update(items);
    }

    /// <summary>
    /// MRU一覧をメニューに追加する
    /// </summary>
    public void Update(ItemCollection items)
    {
        int no = 1;
        foreach (MruItem mru in List)
        {
            string file = mru.file;
            MenuItem item = new() { Header = $"_{no++} {file.Replace("_", "__")}" };
            item.Click += (s, e) => ClickEvent?.Invoke(file, e);
            items.Add(item);
        }
        if (_openItem)
        {
            MenuItem open = new() { Header = "ファイルを開く(_O)" };
            open.Click += (s, e) => OpenFileEvent?.Invoke(this, e);
            items.Add(new Separator());
            items.Add(open);
        }
    }

    private int IndexOf(string file) => List.FindIndex(m => string.Equals(m.file, file, StringComparison.OrdinalIgnoreCase));

    private bool InWorkFolder(string file)
        => !string.IsNullOrEmpty(_path) && string.Equals(Path.GetDirectoryName(file), Path.TrimEndingDirectorySeparator(_path), StringComparison.OrdinalIgnoreCase);
}
