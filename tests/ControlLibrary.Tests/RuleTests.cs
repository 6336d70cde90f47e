using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ControlLibrary;
using Xunit;

namespace ControlLibrary.Tests;

/// <summary>
/// The WPF-free rules that the program's jobs rest on.
/// </summary>
public class RuleTests
{
    private const string ArgsURL = "imagespotdiff-args:";   // as App passes it

    [Fact]
    public void ArgumentSplit_KeepsPlainArgumentsAndSplitsStoreProtocol()
    {
        string[] plain = ["/dark", "a.png"];
        Assert.Same(plain, Libs.ArgumentSplit(plain, ArgsURL, out string files));
        Assert.Equal(string.Empty, files);

        // App.SendToFile's batch for a store install: start "" "<protocol>/dark [%1*%2]", URL-encoded on arrival.
        string arg = ArgsURL + Uri.EscapeDataString("/dark [\"C:\\My Pictures\\a.png\"*C:\\b.png]");
        Assert.Equal(["/dark"], Libs.ArgumentSplit([arg], ArgsURL, out files));
        Assert.Equal("C:\\My Pictures\\a.png*C:\\b.png", files);
    }

    [Fact]
    public void CheckValue_ReadsSettingsAndKeepsDefaultWhenDamaged()
    {
        Assert.Equal(12, Libs.CheckValue("12", 0));
        Assert.Equal(1.5, Libs.CheckValue(string.Format("{0:F2}", 1.5), 1.0));
        Assert.Equal("C:\\a.png", Libs.CheckValue("C:\\a.png", string.Empty));
        Assert.Equal(5.0, Libs.CheckValue("abc", 5.0));
        Assert.Equal(7, Libs.CheckValue(string.Empty, 7));
        Assert.Equal(7, Libs.CheckValue("99999999999", 7));
    }

    [Fact]
    public void MruManage_KeepsNewestFirstWithoutRepeatsWithinMaximum()
    {
        string work = NewFolder();
        string sample = Path.Combine(work, "ImageSpot1.gif");
        string existing = Path.Combine(NewFolder(), "b.png");
        File.WriteAllText(sample, string.Empty);
        File.WriteAllText(existing, string.Empty);
        MruManage mru = new(true);

        mru.Initialize(work, 3, false);
        foreach (string file in new[] { "/p/1.png", "/p/2.png", "/P/1.PNG", sample })
        {
            mru.Update(file);
        }
        Assert.Equal(["/P/1.PNG", "/p/2.png"], mru.List.Select(m => m.file));
        mru.Update("/p/3.png");
        mru.Update("/p/4.png");
        Assert.Equal(["/p/4.png", "/p/3.png", "/P/1.PNG"], mru.List.Select(m => m.file));

        mru.Initialize(work, 3, false);
        Assert.Equal(0, mru.Count);
        foreach (string file in new[] { "/p/1.png", string.Empty, "/p/2.png", "/p/1.png", sample, "/p/3.png", "/p/4.png" })
        {
            mru.Add(file);
        }
        Assert.Equal(["/p/1.png", "/p/2.png", "/p/3.png"], mru.List.Select(m => m.file));

        mru.Initialize(work, 3, true);
        mru.Add("/p/missing.png");
        mru.Add(existing);
        Assert.Equal([existing], mru.List.Select(m => m.file));
    }

    [Fact]
    public void SetCultureInfo_SetsUiCultureAndEmptyKeepsCurrent()
    {
        CultureInfo before = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo ja = Lang.SetCultureInfo("ja-JP");
            Assert.Equal(0x411, ja.LCID);
            Assert.Equal(ja, CultureInfo.CurrentUICulture);
            Assert.Same(CultureInfo.CurrentUICulture, Lang.SetCultureInfo(string.Empty));
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
            CultureInfo.DefaultThreadCurrentUICulture = null;
        }
    }

    [Fact]
    public void WorkFolder_StoreInstallUsesLocalStateAndGivenFolderIsCreated()
    {
        Assert.True(Libs.GetStoreLocal(@"C:\Program Files\WindowsApps\Pkg_1.1.0.0_x64__x\ImageSpotDiff.dll", "Pkg", out string local));
        Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", "Pkg", "LocalState"), local);
        Assert.False(Libs.GetStoreLocal(@"C:\Tools\ImageSpotDiff\ImageSpotDiff.dll", "Pkg", out local));
        Assert.Equal(string.Empty, local);

        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Assert.Equal(folder, AssemblyData.GetFilePath(typeof(Libs).Assembly, folder));
        Assert.True(Directory.Exists(folder));
    }

    [Fact]
    public void VersionInfo_ProgramVersionKeepsSavedZoom()
    {
        Assembly program = Assembly.Load("ImageSpotDiff");
        Version version = program.GetName().Version!;
        VersionInfo info = new(program);
        Assert.Equal(version.Major * 10 + version.Minor, info.VersionNum);
        Assert.True(11 <= info.VersionNum);   // Settings.LoadSetting resets the zoom of files below 11
    }

    private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
}
