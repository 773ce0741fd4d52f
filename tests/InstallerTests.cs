/*
 * Runs the built installer under Mono's installutil against a private temporary root, then checks
 * what it left behind. SetUp writes the registry values, the new documentation, the original help
 * files and the help registry file. InstallUtil copies the build into a current folder and starts
 * installutil with MONO_REGISTRY_PATH, HOME and MSHELP_REGISTRY pointed into the root. The
 * assertions then read back the help registry lines and the Setup folder. Each test gets a fresh
 * root from the field initializer, and Dispose deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Each test runs the built installer under Mono's installutil, the way a user does, on a machine of
// its own: registry, home, help registry file, product folder and current folder in a temporary folder.
public class InstallerTests : IDisposable
{
    /// <summary>
    /// Base collection names without their locale; tests append it, as in Feb + ".1033".
    /// </summary>
    const string Feb = "MS.MSDNQTR.2003FEB", Apr = "MS.MSDNQTR.2003APR";
    /// <summary>
    /// Relative to root; it starts with home/ because InstallUtil sets HOME to root/home, so the
    /// value lands in the current user's Mono registry.
    /// </summary>
    const string UserKey = "home/.mono/registry/CurrentUser/software/microsoft/visualstudio/7.1/javalanguageconversionassistant2.0";

    /// <summary>
    /// Walks four folders up from the test output folder, then into the src build of the same
    /// configuration: from tests/bin/Debug/net8.0/ this gives src/bin/Debug/net48.
    /// </summary>
    static readonly string Build = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..",
        "src", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48"));

    /// <summary>
    /// xUnit creates one instance per test, so every test has its own root and nothing leaks
    /// between tests.
    /// </summary>
    readonly string root = Directory.CreateTempSubdirectory("jlca").FullName;

    string HelpRegistry => Path.Combine(root, "help.txt");
    string Product => Path.Combine(root, "product");
    string Docs(int locale) => Path.Combine(Product, "JavaLanguageConversionAssistant", "Documentation", locale.ToString());
    string Setup(int locale) => Path.Combine(Product, "JavaLanguageConversionAssistant", "Setup", locale.ToString());
    /// <summary>
    /// Each collection has its own original folder, so the paths in the registry show which
    /// collection a file belongs to.
    /// </summary>
    string Original(string collection, string extension) => Path.Combine(root, "original", collection, "dv_jlca" + extension);

    public void Dispose() => Directory.Delete(root, true);

    // ProductDir, MSDNHelpLocale, the new documentation for the locale, and each collection (name
    // ending in its language) holding dv_jlca with original files of its own.
    void SetUp(int locale, params string[] collections)
    {
        // Written under root/registry, the folder that InstallUtil passes as MONO_REGISTRY_PATH.
        WriteValue("registry/LocalMachine/software/microsoft/visualstudio/7.1/setup/vs", "ProductDir", Product);
        WriteValue(UserKey, "MSDNHelpLocale", locale.ToString());
        Directory.CreateDirectory(Docs(locale));
        // The files are empty; the tests only compare paths, never content.
        File.WriteAllText(Path.Combine(Docs(locale), "dv_jlca.hxs"), "");
        File.WriteAllText(Path.Combine(Docs(locale), "dv_jlca.hxi"), "");
        foreach (string collection in collections)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Original(collection, ".hxs")));
            File.WriteAllText(Original(collection, ".hxs"), "");
            File.WriteAllText(Original(collection, ".hxi"), "");
        }
        // One line per collection, in argument order, which later index checks such as [2] rely
        // on; the language is the last dotted part, so "MS.MSDNQTR.2003FEB.1033" gives "1033"; the
        // query and attribute files are empty.
        File.WriteAllLines(HelpRegistry, collections.Select(c => string.Join("\t", c, "dv_jlca", c.Split('.').Last(),
            Original(c, ".hxs"), Original(c, ".hxi"), "", "")));
    }

    void WriteValue(string key, string name, string value)
    {
        Directory.CreateDirectory(Path.Combine(root, key));
        // Overwrites any earlier values.xml, so a second call replaces the value; the failure test
        // uses this to set "none".
        File.WriteAllText(Path.Combine(root, key, "values.xml"),
            $"<values>\n<value name=\"{name}\"\ntype=\"string\">{value}</value>\n</values>\n");
    }

    // Runs installutil from a current folder that holds the build, and returns what it and the
    // programs it started wrote to standard output.
    string InstallUtil(params string[] switches)
    {
        string current = Path.Combine(root, "current");
        Directory.CreateDirectory(current);
        foreach (string file in Directory.GetFiles(Build))
        {
            // Overwrite is on because a test may run installutil twice on the same current folder.
            File.Copy(file, Path.Combine(current, Path.GetFileName(file)), true);
        }
        var info = new ProcessStartInfo("mono") { WorkingDirectory = current, RedirectStandardOutput = true };
        info.ArgumentList.Add("/usr/lib/mono/4.5/installutil.exe");
        // Switches such as "/u" go before the assembly name.
        switches.ToList().ForEach(info.ArgumentList.Add);
        info.ArgumentList.Add("JLCA20HelpRegistration.exe");
        info.Environment["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
        info.Environment["HOME"] = Path.Combine(root, "home");
        info.Environment["MSHELP_REGISTRY"] = HelpRegistry;
        using Process process = Process.Start(info);
        // The output is read to its end before waiting, so a full pipe cannot block the child
        // process.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    /// <summary>
    /// Single throws unless exactly one line names the collection, which makes a missing or
    /// duplicated registration fail the test.
    /// </summary>
    string[] Registered(string collection) =>
        File.ReadAllLines(HelpRegistry).Select(l => l.Split('\t')).Single(t => t[0] == collection);

    /// <summary>
    /// The expected uninstall settings: four key=value lines in this order, with empty query and
    /// attribute files because SetUp registered none.
    /// </summary>
    string[] Settings(string collection) => new[] {
        "hxsTitleFile=" + Original(collection, ".hxs"), "hxiIndexFile=" + Original(collection, ".hxi"),
        "hxqQueryFile=", "hxrAttrFile=" };

    [Fact]
    public void InstallRegistersTheNewHelpInBothBaseCollectionsAndSavesTheOriginals()
    {
        SetUp(1033, Feb + ".1033", Apr + ".1033", "MS.VSCC.2003.1033");
        // The third line is the non-base collection, which install must leave as it is.
        string other = File.ReadAllLines(HelpRegistry)[2];

        InstallUtil();

        foreach (string collection in new[] { Feb + ".1033", Apr + ".1033" })
        {
            Assert.Equal(new[] { collection, "dv_jlca", "1033", Path.Combine(Docs(1033), "dv_jlca.hxs"),
                Path.Combine(Docs(1033), "dv_jlca.hxi"), "", "" }, Registered(collection));
        }
        Assert.Equal(other, File.ReadAllLines(HelpRegistry)[2]);
        Assert.Equal(Settings(Feb + ".1033"), File.ReadAllLines(Path.Combine(Setup(1033), "UninstallFEB.txt")));
        Assert.Equal(Settings(Apr + ".1033"), File.ReadAllLines(Path.Combine(Setup(1033), "UninstallAPR.txt")));
    }

    [Fact]
    public void UninstallPutsTheOriginalFilesBackAndLeavesNoSettingsOrLog()
    {
        SetUp(1033, Feb + ".1033", Apr + ".1033");
        string before = File.ReadAllText(HelpRegistry);

        InstallUtil();
        // Makes sure install changed the registry, so that the equality after uninstall proves
        // something.
        Assert.NotEqual(before, File.ReadAllText(HelpRegistry));
        InstallUtil("/u");

        Assert.Equal(before, File.ReadAllText(HelpRegistry));
        // GetFiles throws on a missing folder, so this also requires that the Setup folder
        // remains, empty.
        Assert.Empty(Directory.GetFiles(Setup(1033)));
    }

    [Fact]
    public void TheLocaleFromTheRegistryPicksTheCollectionsAndFolders()
    {
        // Both locales are registered, but only the 1031 ones may change.
        SetUp(1031, Feb + ".1031", Apr + ".1031", Feb + ".1033", Apr + ".1033");

        InstallUtil();

        Assert.Equal(Path.Combine(Docs(1031), "dv_jlca.hxs"), Registered(Feb + ".1031")[3]);
        Assert.Equal(Path.Combine(Docs(1031), "dv_jlca.hxs"), Registered(Apr + ".1031")[3]);
        Assert.Equal(Original(Feb + ".1033", ".hxs"), Registered(Feb + ".1033")[3]);
        Assert.Equal(Original(Apr + ".1033", ".hxs"), Registered(Apr + ".1033")[3]);
        Assert.Equal(Settings(Feb + ".1031"), File.ReadAllLines(Path.Combine(Setup(1031), "UninstallFEB.txt")));
        // No settings are written for the locale that was not chosen.
        Assert.False(Directory.Exists(Setup(1033)));
    }

    // The rollback puts back only what the failed install replaced, and the log shows the cause.
    [Theory]
    [InlineData("the documentation lacks dv_jlca.hxi")]
    [InlineData("the documentation lacks dv_jlca.hxi and the locale value is no number")]
    [InlineData("the help is installed already")]
    public void AFailedInstallRollsBackAndShowsTheErrorLog(string fault)
    {
        SetUp(1033, Feb + ".1033");
        bool installedAlready = fault == "the help is installed already";
        // For a repeat install, the log must name the existing settings file; the other cases
        // replace cause with the missing .hxi.
        string settings = Path.Combine(Setup(1033), "UninstallFEB.txt"), cause = settings;
        if (installedAlready)
        {
            InstallUtil();
        }
        else
        {
            cause = Path.Combine(Docs(1033), "dv_jlca.hxi");
            File.Delete(cause);
            if (fault.EndsWith("no number"))
            {
                WriteValue(UserKey, "MSDNHelpLocale", "none");
            }
        }
        // Taken after any first install, so the rollback is compared against the state just before
        // the failing run.
        string before = File.ReadAllText(HelpRegistry);

        string output = InstallUtil();

        Assert.Equal(before, File.ReadAllText(HelpRegistry));
        // Sorted names; after a repeat install, the settings from the first install must survive
        // next to the log.
        Assert.Equal(installedAlready ? new[] { "SetupErrors.log", "UninstallFEB.txt" } : new[] { "SetupErrors.log" },
            Directory.GetFiles(Setup(1033)).Select(Path.GetFileName).Order());
        if (installedAlready)
        {
            Assert.Equal(Settings(Feb + ".1033"), File.ReadAllLines(settings));
        }
        string log = File.ReadAllText(Path.Combine(Setup(1033), "SetupErrors.log"));
        Assert.Contains(cause, log);
        Assert.Contains(log, output);
    }

    [Fact]
    public void ABaseCollectionNotRegisteredForTheLocaleIsSkipped()
    {
        // FEB exists only for 1031 while the locale is 1033, so only APR qualifies.
        SetUp(1033, Feb + ".1031", Apr + ".1033");
        string feb = File.ReadAllLines(HelpRegistry)[0];

        InstallUtil();

        Assert.Equal(feb, File.ReadAllLines(HelpRegistry)[0]);
        Assert.Equal(Path.Combine(Docs(1033), "dv_jlca.hxs"), Registered(Apr + ".1033")[3]);
        Assert.Equal(new[] { "UninstallAPR.txt" }, Directory.GetFiles(Setup(1033)).Select(Path.GetFileName));
    }

    [Theory]
    [InlineData("a line out of order")]
    [InlineData("a path to a file that is gone")]
    public void AnUninstallWhoseSettingsNoLongerReadRightRegistersNothingBack(string fault)
    {
        SetUp(1033, Feb + ".1033");
        InstallUtil();
        string settings = Path.Combine(Setup(1033), "UninstallFEB.txt");
        if (fault == "a line out of order")
        {
            // Reversing the four lines keeps their values but breaks the expected order.
            File.WriteAllLines(settings, File.ReadAllLines(settings).Reverse());
        }
        else
        {
            File.Delete(Original(Feb + ".1033", ".hxs"));
        }
        string installed = File.ReadAllText(HelpRegistry);

        InstallUtil("/u");

        // Neither fault may change the registry, and the settings file must be kept.
        Assert.Equal(installed, File.ReadAllText(HelpRegistry));
        Assert.True(File.Exists(settings));
    }
}
