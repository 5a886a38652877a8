using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Boomerang10;
using Boomerang10.Properties;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from reset settings with the add-in started on a new Outlook stand-in.
public class UtilityTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own store and its own startup.
    /// </summary>
    readonly Outlook.Application outlook = new Outlook.Application();
    readonly Outlook.Folder root;

    public UtilityTests()
    {
        // The add-in's analytics requests stay on this machine: a closed port refuses them.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
        // Reset puts every setting back to its default and saves it, so the startup below is a
        // first run inside the trial.
        Settings.Default.Reset();
        new ThisAddIn(outlook).ThisAddIn_Startup(outlook, EventArgs.Empty);
        root = outlook.Session.DefaultStore.GetRootFolder();
    }

    // Closes each message box that the call shows, and counts them.
    static int MessageBoxesShownBy(Action call)
    {
        int shown = 0;
        // A WinForms timer ticks on this thread only while messages are pumped, which a shown
        // box's modal loop does.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            // The forms are copied with ToList first, because closing a form removes it from
            // OpenForms while the loop walks it.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                shown++;
                form.Close();
            }
        };
        timer.Start();
        // If the call shows no box, the timer never ticks and the count stays 0.
        call();
        timer.Stop();
        return shown;
    }

    [Fact]
    public void StartupRegistersTheAddInAndMakesTheStorageFolder()
    {
        Assert.Same(outlook, Globals.ThisAddIn.Application);
        // Startup already made the folder, so the getter must return that same folder, not a new
        // one.
        Assert.Same(root.Folders["Boomerang"], Utility.GetBoomerangFolder());
    }

    [Fact]
    public void StorageFolderThatCannotBeAddedShowsAnError()
    {
        Outlook.Folder folder = null;
        Assert.Equal(1, MessageBoxesShownBy(() => folder = Utility.CreateBoomerangFolder()));
        Assert.Null(folder);
    }

    [Fact]
    public void ReturnFolderIsTheInboxOrTheSavedFolder()
    {
        // With empty saved IDs, the Inbox is expected.
        Assert.Same(root.Folders["Inbox"], Utility.GetReturnFolder());
        Outlook.Folder chosen = root.Folders.Add("Later", Type.Missing);
        Settings.Default.ReturnFolderEID = chosen.EntryID;
        Settings.Default.ReturnFolderSID = chosen.StoreID;
        Assert.Same(chosen, Utility.GetReturnFolder());
    }

    [Fact]
    public void SavedReturnFolderThatIsGoneShowsAMessage()
    {
        Outlook.Folder gone = new Outlook.Application().Session.DefaultStore.GetRootFolder();
        Settings.Default.ReturnFolderEID = gone.EntryID;
        Settings.Default.ReturnFolderSID = gone.StoreID;
        Outlook.Folder folder = null;
        Assert.Equal(1, MessageBoxesShownBy(() => folder = Utility.GetReturnFolder()));
        Assert.Null(folder);
    }

    [Fact]
    public void TrialRecordsTheFirstRunAndEndsAfterTwoWeeks()
    {
        // Reload reads the stored values back, which shows that startup saved the first-run time
        // and didn't only hold it in memory.
        Settings.Default.Reload();
        Assert.Equal(DateTime.Today, Settings.Default.FirstDateRun.Date);
        Assert.True(Utility.allow_run());

        Settings.Default.FirstDateRun = DateTime.Now.AddDays(-15);
        Settings.Default.Save();
        Outlook.Application later = new Outlook.Application();
        new ThisAddIn(later).ThisAddIn_Startup(later, EventArgs.Empty);
        Assert.Throws<System.Runtime.InteropServices.COMException>(() => later.Session.DefaultStore.GetRootFolder().Folders["Boomerang"]);
    }

    [Fact]
    public void WrongProductKeyIsRefused()
    {
        // A made-up key with an expired trial must be refused after one box.
        Settings.Default.ProductKey = "ABCD-EFGH-IJKL-MNOP";
        Settings.Default.FirstDateRun = DateTime.Now.AddDays(-15);
        bool allowed = true;
        Assert.Equal(1, MessageBoxesShownBy(() => allowed = Utility.allow_run()));
        Assert.False(allowed);
    }

    [Fact]
    public void AnalyticsSendsOneGetForEachAction()
    {
        // Port 0 lets the system pick a free port. Because the listener is set as the proxy, each
        // request line carries the full URL.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        try
        {
            Utility.log_msg_boomeranged();
            Utility.log_msg_random();
            Utility.log_installed();
            Utility.log_expired();
            Utility.log_purchased("KEY1");
            // uid is the first-run time as a file time. Each call adds its own ua code, and the
            // purchase call also adds the key.
            string url = "http://www.snoozeware.example/boomerang/analytics/analytics.php?uid=" + Settings.Default.FirstDateRun.ToFileTime() + "&ua=";
            List<string> expected = new[] { "b", "r", "i", "t", "p&key=KEY1" }.Select(ua => "GET " + url + ua + " HTTP/1.1").ToList();
            List<string> received = new List<string>();
            // Requests can arrive in any order and each on its own connection, so accepting goes
            // on until every expected line is seen. Any extra lines don't matter.
            while (expected.Except(received).Any())
            {
                Task<TcpClient> accept = listener.AcceptTcpClientAsync();
                // The timeout fails the test instead of letting it hang when a request never
                // comes.
                Assert.True(accept.Wait(TimeSpan.FromSeconds(60)), "An analytics request is missing.");
                using (TcpClient client = accept.Result)
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader request = new StreamReader(stream);
                    received.Add(request.ReadLine());
                    while (!string.IsNullOrEmpty(request.ReadLine())) { }
                    // Proxy-Connection: close stops a Mono client from keeping this connection
                    // alive, so its next request comes through a new accept.
                    byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nProxy-Connection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
            }
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void DebugLogAppendsToTheFileOnTheDesktop()
    {
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        // The folder is created first so the log has somewhere to go. CreateDirectory does nothing
        // if the folder already exists.
        Directory.CreateDirectory(desktop);
        string line = "test line " + Guid.NewGuid();
        Utility.logLine(line);
        // A unique line is checked as the file's last line, so text left by earlier runs doesn't
        // matter.
        Assert.Equal(line, File.ReadLines(Path.Combine(desktop, "boomeranglog.txt")).Last());
    }

    [Fact]
    public void TellAFriendOpensTheInvitationMail()
    {
        StringWriter shown = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(shown);
        try
        {
            Utility.tell_a_friend();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Defeat Email Overload with Boomerang!", shown.ToString());
        Assert.Contains("boomerang/refer", shown.ToString());
    }
}
