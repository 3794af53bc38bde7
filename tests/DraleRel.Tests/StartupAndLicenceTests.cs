/*
 * Covers start-up and licensing code that runs without the order feed. This includes where windows
 * open and how their place is saved, a separate run of the built program with no active screen,
 * and licence calls when the licence server cannot be reached. It also covers offline token checks
 * and expiry notices, the logger's day files and their cleanup, and how connection strings are
 * built. The private AppContext handlers are called through reflection on an object whose
 * constructor never ran. Settings are written, and in one test reloaded from disk, so their values
 * outlast a single test.
 */
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Runtime.Serialization;
using DraleRel.DBUtilities;
using DraleRel.En_Decypt;
using DraleRel.Handlers;
using DraleRel.Models.SetupSpesificModels;
using DraleRel.Properties;
using static DraleRel.Tests.TestSupport;

namespace DraleRel.Tests;

public class StartupAndLicenceTests
{
    [Fact]
    public void A_screen_opens_at_its_saved_place_and_closing_it_saves_place_size_and_state()
    {
        // One screen has a saved place and size. The other has neither and is expected to open
        // maximized.
        var screen = new ScreenAndPositionModel { ScreenType = ScreenTypes.KitchenScreen, IsActive = true, ScreenLocation = new Point(40, 30), ScreenSize = new Size(640, 480) };
        var unplaced = new ScreenAndPositionModel { ScreenType = ScreenTypes.WaiterScreen, IsActive = true };
        ScreenSetupHandler.ScreenList = new() { screen, unplaced };
        // GetUninitializedObject creates the AppContext without running its constructor, so none
        // of its start-up work happens. Only the two handlers are used.
        var context = (AppContext)FormatterServices.GetUninitializedObject(typeof(AppContext));
        // Another window stays open, so closing this one does not end the program.
        using var keeper = new Form();
        keeper.Show();
        // Each form carries its screen model in Tag, and the handlers are expected to place or
        // save the form from that model.
        using var form = new Form { Tag = screen, StartPosition = FormStartPosition.Manual };
        using var maximized = new Form { Tag = unplaced };

        CallPrivate(typeof(AppContext), "Form_Load", context, form, EventArgs.Empty);
        CallPrivate(typeof(AppContext), "Form_Load", context, maximized, EventArgs.Empty);
        Assert.Equal((new Point(40, 30), new Size(640, 480)), (form.Location, form.Size));
        Assert.Equal(FormWindowState.Maximized, maximized.WindowState);

        form.Show();
        // A place no earlier run has saved, so only this run's save can bring it back.
        var place = new Point(100 + Environment.TickCount % 300, 120);
        form.Location = place;
        form.Size = new Size(700, 500);
        CallPrivate(typeof(AppContext), "Form_FormClosed", context, form, new FormClosedEventArgs(CloseReason.UserClosing));
        // What the next start reads: the settings loaded again from disk.
        Settings.Default.Reload();
        // After the reload, this call with false is expected to rebuild ScreenList from the saved
        // settings.
        ScreenSetupHandler.ScreenListDeAndSerialize(false);

        var saved = ScreenSetupHandler.ScreenList[0];
        // The saved entry keeps its position in the list and records the new place, the new size
        // and the Normal state.
        Assert.Equal((place, new Size(700, 500), FormWindowState.Normal), (saved.ScreenLocation, saved.ScreenSize, saved.ScreenWindowState));
        Assert.Equal(ScreenTypes.WaiterScreen, ScreenSetupHandler.ScreenList[1].ScreenType);
    }

    [Fact]
    public void The_program_exits_at_once_when_no_screen_is_active()
    {
        var folder = Directory.CreateDirectory(Path.Combine(DbFolder, "start")).FullName;
        var bin = AppDomain.CurrentDomain.BaseDirectory;
        // Every .dll and .exe next to the tests is copied into a scratch folder, so the started
        // program does not use the test's own folder.
        foreach (var file in Directory.GetFiles(bin).Where(x => x.EndsWith(".dll") || x.EndsWith(".exe")))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        }
        var config = File.ReadAllText(Path.Combine(bin, "DraleRel.exe.config"));
        // Every "IsActive":true in the copied config becomes false, so the saved screen list has
        // no active screen.
        File.WriteAllText(Path.Combine(folder, "DraleRel.exe.config"), config.Replace("\"IsActive\":true", "\"IsActive\":false"));
        var start = new ProcessStartInfo("mono", Path.Combine(folder, "DraleRel.exe")) { UseShellExecute = false };
        // HOME points the child's home directory at the scratch folder.
        start.EnvironmentVariables["HOME"] = folder;

        using var program = Process.Start(start)!;
        // The program gets thirty seconds to exit, and it must exit with code 0.
        Assert.True(program.WaitForExit(30000));
        Assert.Equal(0, program.ExitCode);
    }

    [Fact]
    public async Task The_licence_server_cannot_be_reached_so_every_online_call_fails()
    {
        ResetDatabase();
        GlobalVariables.LicenseNo = string.Empty;
        // A marker value that the failed UpdatePackage call below must leave unchanged.
        Settings.Default.Package = "unchanged";

        Assert.False(await LicenseCheck.Authorize());
        // Authorize returns false, yet the licence number has been filled in as "1000".
        Assert.Equal("1000", GlobalVariables.LicenseNo);
        Assert.False(LicenseCheck.OnlineValidated);
        Assert.False(await LicenseCheck.UpdatePackage(Packages.Full));
        Assert.Equal("unchanged", Settings.Default.Package);
        // Creating a licence throws instead of returning a result.
        await Assert.ThrowsAnyAsync<Exception>(() => LicenseCheck.CreateKitchenLicense(Packages.Full, 2));
    }

    [Fact]
    public void The_saved_token_is_valid_offline_until_its_expiry_and_expiry_is_announced_within_14_days()
    {
        // This builds an unsigned token whose validity starts 60 days before its expiry.
        string Token(DateTime expires) => new JwtSecurityTokenHandler().WriteToken(
            new JwtSecurityToken(notBefore: expires.AddDays(-60), expires: expires));

        // A token with a "Bearer " prefix that expires in three days passes, and one without the
        // prefix that expired a day ago fails.
        Settings.Default.JwtToken = "Bearer " + Token(DateTime.UtcNow.AddDays(3));
        LicenseCheck.OfflineValidation();
        Assert.True(LicenseCheck.OfflineValidated);
        Settings.Default.JwtToken = Token(DateTime.UtcNow.AddDays(-1));
        LicenseCheck.OfflineValidation();
        Assert.False(LicenseCheck.OfflineValidated);

        LicenseCheck.ExpirationMessage = string.Empty;
        LicenseCheck.SetExpirationDateMessage(DateTime.Now.AddDays(30));
        Assert.Equal(string.Empty, LicenseCheck.ExpirationMessage);
        // The extra hour keeps the whole-day count at 10 even though some time passes before the
        // method reads the clock. Thirty days out gives no message at all.
        LicenseCheck.SetExpirationDateMessage(DateTime.Now.AddDays(10).AddHours(1));
        Assert.Equal("Din lisens utløper om 10 dager.", LicenseCheck.ExpirationMessage);
    }

    [Fact]
    public void Log_entries_go_to_the_day_files_and_logs_unread_for_three_months_are_deleted()
    {
        var logs = Path.Combine(GlobalVariables.FileDirectory, "Logs");
        // A fresh GUID separates this run's entries from older ones in the same day file.
        var marker = Guid.NewGuid().ToString();
        Logger.Start();
        Logger.GeneralLogger(marker);
        Logger.ExceptionLogger(marker, new InvalidOperationException("boom"));
        string Read(string kind)
        {
            var file = Path.Combine(logs, $"{DateTime.Now:dd-MM-yyyy} {kind}.txt");
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }
        // The entries are allowed up to five seconds to appear in the exception log after the
        // call.
        for (int i = 0; i < 50 && !Read("ExceptionsLog").Contains(marker); i++) Thread.Sleep(100);
        Assert.Contains(marker, Read("GeneralLog"));
        Assert.Contains("InvalidOperationException: boom", Read("ExceptionsLog"));

        var old = Path.Combine(logs, "old.txt");
        var recent = Path.Combine(logs, "recent.txt");
        File.WriteAllText(old, "");
        File.WriteAllText(recent, "");
        // Only the file last read four months ago is deleted, and the recent one is removed by the
        // test itself.
        File.SetLastAccessTime(old, DateTime.Now.AddMonths(-4));
        Logger.DeleteOlderLogs();
        Assert.False(File.Exists(old));
        Assert.True(File.Exists(recent));
        File.Delete(recent);
    }

    [Fact]
    public void Connection_strings_carry_the_decrypted_password_or_windows_sign_in()
    {
        Assert.Equal(string.Empty, PasswordHashing.Decrypt(string.Empty));
        Settings.Default.Server = "kasse";
        Settings.Default.Database = "pos";
        Settings.Default.WinAuth = false;
        Settings.Default.Username = "sa";
        Settings.Default.Password = PasswordHashing.Encrypt("hemmelig");
        // The stored setting is encrypted, and GetConString puts the decrypted password back into
        // the string.
        Assert.DoesNotContain("hemmelig", Settings.Default.Password);

        Assert.Equal("Data Source=kasse;Initial Catalog=pos;User Id=sa;Password=hemmelig;Connection Timeout=10;TrustServerCertificate=True;", DBConnections.GetConString());
        // With Windows sign-in, the user name and password are left out and Integrated Security is
        // used.
        Assert.Equal("Data Source=kasse;Initial Catalog=pos;Integrated Security=True;Connection Timeout=10;TrustServerCertificate=True;",
            DBConnections.TestConnectionString("kasse", "pos", true, "sa", "hemmelig"));
        // The server string always targets master and uses the password exactly as given.
        Assert.Equal("Data Source=kasse;Initial Catalog=master;User Id=sa;Password=x;Connection Timeout=10;TrustServerCertificate=True;",
            DBConnections.GetServerConString("kasse", false, "sa", "x"));
    }
}
