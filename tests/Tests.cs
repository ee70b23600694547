/*
 * xUnit tests that drive the two scenes the example builds through the stub player loop, checking
 * screen texts, player prefs, the log and the GET requests that reach a local listener. SceneTest
 * gives each test a fresh temporary working folder, captures standard output and error in writers,
 * and serves HTTP on a free loopback port; Dispose restores the console and closes the listener.
 * Each test writes a config file, resets the player's shared static state, builds the scene and
 * runs one frame, then feeds lines through Scenes.Input and runs more frames while requests
 * arrive. Parallel runs are off because the player, the current directory, the console and
 * UI.instance are process-wide.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test: a folder and player prefs of its own, the scene as the example builds it, and an HTTP listener
// on 127.0.0.1 that answers 404 to /missing and 200 to the rest.
public abstract class SceneTest : IDisposable
{
    protected readonly string url;
    /// <summary>
    /// Filled by the listener task and read by the test thread, so it is a concurrent queue; each
    /// entry keeps the path and its arrival time.
    /// </summary>
    protected readonly ConcurrentQueue<(string path, DateTime time)> requests = new();
    protected readonly StringWriter log = new(), output = new();
    readonly HttpListener listener = new();
    readonly TextWriter stdout = Console.Out, stderr = Console.Error;

    protected SceneTest()
    {
        // Config files, pictures and Path.GetFullPath all resolve against the current directory,
        // so each test starts in an empty one.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        PlayerPrefs.folder = Directory.GetCurrentDirectory();
        Console.SetOut(output);
        Console.SetError(log);
        // Binding port 0 lets the system pick a free port; the probe is stopped so the
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        // Loops until Close in Dispose makes GetContextAsync throw, which ends the task.
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                requests.Enqueue((context.Request.Url.AbsolutePath, DateTime.Now));
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                context.Response.Close();
            }
        });
    }

    public void Dispose()
    {
        listener.Close();
        Console.SetOut(stdout);
        Console.SetError(stderr);
    }

    protected string[] Paths => requests.Select(request => request.path).ToArray();

    // The player loop for at most that many seconds, or until done; Run(0) is one frame.
    protected static void Run(double seconds, Func<bool> done = null)
    {
        // Player.Run asks only after each frame, so a frame always runs; Run(2, done) stops after
        // the first frame in which done holds, or after about 60 frames at 30 per second.
        var end = DateTime.Now.AddSeconds(seconds);
        Player.Run(() => DateTime.Now < end && !(done?.Invoke() ?? false));
    }

    /// <summary>
    /// Throws NullReferenceException when no active object has that name.
    /// </summary>
    protected static string Text(string name) => GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;

    /// <summary>
    /// Cuts a time down to its whole second, e.g. 10:00:02.700 to 10:00:02.000, because start and
    /// end are written to the config with whole seconds only.
    /// </summary>
    protected static DateTime Second(DateTime time) => time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond));
}

public class MatrixTests : SceneTest
{
    /// <summary>
    /// One config block, each item on its own line: "Button", the number of URL and delay pairs
    /// (half the commands, e.g. 8 arguments give 4), name, image, the pairs, start and end.
    /// </summary>
    static string Block(string name, string image, string start, string end, params string[] commands) =>
        $"Button\n{commands.Length / 2}\n{name}\n{image}\n{string.Join("\n", commands)}\n{start}\n{end}\n";

    string Fan => Block("Fan", "None", "None", "None", url + "fan", "0");

    /// <summary>
    /// Resetting the player and UI.instance keeps objects and the singleton of an earlier Start out
    /// of the new scene; Run(0) then gives each script its Start and one Update.
    /// </summary>
    static void Start(params string[] blocks)
    {
        File.WriteAllText("defaultconfig.txt", string.Concat(blocks));
        Player.Reset();
        UI.instance = null;
        Scenes.Matrix();
        Run(0);
    }

    static string[] Screen() => Scenes.Screen().Split('\n');

    static Canvas Settings => GameObject.Find("SettingsCanvas").GetComponent<Canvas>();

    [Fact]
    public void StartShowsOneButtonPerBlockWithItsNameOrPictureAndItsStartAndEnd()
    {
        // Door's picture is written before Start; fan.png is not written, which the last assert
        // expects to be logged.
        File.WriteAllBytes("door.png", Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAAAAACcgYFdAAAAC0lEQVR42mNggAIAAAkAAWj2z04AAAAASUVORK5CYII="));
        Start(Block("Lights", "None", "None", "None", url + "a", "0", url + "a", "0", url + "a", "0", url + "a", "0"),
            Block("Door", "door.png", "08:00:00 AM", "09:00:00 PM", url + "b", "0"),
            Block("Fan", "fan.png", "None", "None", url + "c", "0"));
        // Index 0 is the Clock; the next eight are the buttons' texts in order, with no Name line
        // for Door, whose block has a picture.
        Assert.Equal(new[] { "Name: Lights", "Start: ", "End: ", "Start: 08:00:00 AM", "End: 09:00:00 PM", "Name: Fan", "Start: ", "End: " },
            Screen()[1..9]);
        var picture = GameObject.Find("Buttons").transform.GetChild(1).GetComponent<ButtonUiHolder>().itemImage.sprite.texture;
        Assert.Equal((2, 3), (picture.width, picture.height));
        Assert.Contains("Files doest Exit : " + Path.GetFullPath("fan.png"), log.ToString());
    }

    [Fact]
    public void ClickSendsTheGetsInOrderWithTheirDelaysAndLogsEachUrlAndError()
    {
        Start(Fan, Block("Door", "None", "None", "None", url + "open", "500", url + "missing", "0"));
        Scenes.Input("2");
        Run(5, () => Text("LogText").Contains("404"));
        Assert.Equal(new[] { "/open", "/missing" }, Paths);
        Assert.True(requests.Last().time - requests.First().time >= TimeSpan.FromMilliseconds(500));
        // Newest first: the /missing error and its URL, then the empty error of /open and its URL.
        Assert.Equal($" 404 Not Found\n\n {url}missing\n\n \n\n {url}open\n\n", Text("LogText"));
    }

    [Fact]
    public void SchedulesFireAtStartAndWhenTheClockReachesTheirStartAndEnd()
    {
        DateTime start = DateTime.Now.AddSeconds(2), end = start.AddSeconds(1);
        Start(Block("Daily", "None", start.ToString("hh:mm:ss tt"), end.ToString("hh:mm:ss tt"), url + "daily", "0"),
            Block("Dated", "None", start.ToString("yyyy-MM-dd hh:mm:ss tt"), end.ToString("yyyy-MM-dd hh:mm:ss tt"), url + "dated", "0"),
            Block("Boot", "None", "Onstart", "None", url + "boot", "0"));
        Run(4);
        Assert.Equal("/boot", Paths[0]);
        // Each timed block fires at start and again at end, and Boot once at the first frame;
        // sorting ignores the order among the timed GETs.
        Assert.Equal(new[] { "/boot", "/daily", "/daily", "/dated", "/dated" }, Paths.OrderBy(path => path));
        Assert.All(requests.Skip(1), request => Assert.True(request.time >= Second(start)));
    }

    [Fact]
    public void ClockShowsTheDateAndTime()
    {
        Start(Fan);
        var shown = DateTime.ParseExact(Text("Clock"), "yyyy-MM-dd hh:mm:ss tt", null);
        Assert.True((DateTime.Now - shown).Duration() < TimeSpan.FromSeconds(2));
    }

    [Fact]
    public void SettingsCoversTheMatrixUntilReturn()
    {
        Start(Fan);
        Scenes.Input("Settings");
        Assert.True(Settings.enabled);
        // Reaches sends clicks only to the topmost enabled canvas, now SettingsCanvas, so this
        // matrix click is dropped, as the empty requests below confirm.
        Scenes.Input("1");
        Scenes.Input("Return");
        Assert.False(Settings.enabled);
        Run(0.5);
        Assert.Empty(requests);
        Scenes.Input("1");
        Run(2, () => requests.Count > 0);
        Assert.Equal(new[] { "/fan" }, Paths);
    }

    [Fact]
    public void SubmitWithAWrongKeyLeavesTheDemoAndAShortOneIsLogged()
    {
        Start(Fan);
        Scenes.Input("Settings");
        Scenes.Input("Registration abc");
        Scenes.Input("Submit");
        // A three-letter key makes the submit handler throw; Player.Safely logs the exception and
        // the test goes on.
        Assert.Contains("IndexOutOfRangeException", log.ToString());
        Scenes.Input("Registration abcdefgh");
        Scenes.Input("Submit");
        Assert.Equal("", PlayerPrefs.GetString("set"));
        Assert.DoesNotContain("Successful", Text("LogText"));
    }

    [Fact]
    public void DemoRecordsTheInstallDateAndAfterFifteenDaysLocksTheMatrix()
    {
        Start(Fan);
        Assert.Equal("true", PlayerPrefs.GetString("reg"));
        Assert.True((DateTime.Now - Convert.ToDateTime(PlayerPrefs.GetString("di"))).Duration() < TimeSpan.FromSeconds(2));
        // Moves the install date "di" back 14, then 16 days and rebuilds; only the 16-day run
        // opens the settings canvas.
        foreach (var (days, expired) in new[] { (14, false), (16, true) })
        {
            PlayerPrefs.SetString("di", DateTime.Now.AddDays(-days).ToString());
            Start(Fan);
            Assert.Equal(expired, Settings.enabled);
        }
        Assert.StartsWith(" Demo Expired - Please Click Info", Text("LogText"));
        // Find gives null, so in the expired state Return is inactive or out of the scene and the
        // matrix cannot be reached again.
        Assert.Null(GameObject.Find("Return"));
        Scenes.Input("1");
        Run(0.5);
        Assert.Empty(requests);
    }

    [Fact]
    public void InfoOpensTheProducersPage()
    {
        Start(Fan);
        Scenes.Input("Settings");
        Scenes.Input("Info");
        Assert.Contains("Open URL: http://www.producer.example/httpmatrix.htm", output.ToString());
    }

    [Fact]
    public void RefreshReloadsTheFileAndATypedPathLoadsThatFile()
    {
        Start(Fan);
        File.WriteAllText("defaultconfig.txt", Block("Lamp", "None", "None", "None", url + "lamp", "0") + Fan);
        Scenes.Input("Refresh");
        Assert.Equal(new[] { "Name: Lamp", "Name: Fan" }, Screen().Where(line => line.StartsWith("Name")));
        File.WriteAllText("other.txt", Block("TV", "None", "None", "None", url + "tv", "0", url + "tv", "0"));
        // Typing into Path fires onEndEdit, which loads that file in place of defaultconfig.txt.
        Scenes.Input("Path other.txt");
        Assert.Equal(new[] { "Name: TV" }, Screen().Where(line => line.StartsWith("Name")));
    }
}

public class ListTests : SceneTest
{
    readonly DateTime at = DateTime.Now.AddSeconds(2);

    void Start()
    {
        // A "List" line and three empty lines, then each entry's label, URL and time, with an
        // empty line between entries.
        File.WriteAllText("listconfig.txt",
            $"List\n\n\n\nLamp\n{url}lamp\n{at:hh:mm:ss tt}\n\nDoor\n{url}door\n10:00:00 AM\n\nFan\n{url}fan\n11:00:00 AM");
        Player.Reset();
        Scenes.List();
        Run(0);
    }

    [Fact]
    public void ListShowsEachLabelAndEachTimeWithItsUrl()
    {
        Start();
        Assert.Equal("Lamp\nDoor\nFan\n", Text("List"));
        Assert.Equal($"{at:hh:mm:ss tt} {url}lamp\n10:00:00 AM {url}door\n11:00:00 AM {url}fan\n", Text("Time"));
    }

    [Fact]
    public void ClockShowsTheTime()
    {
        Start();
        var shown = DateTime.ParseExact(Text("Clock"), "hh:mm:ss tt", null);
        Assert.True((DateTime.Now.TimeOfDay - shown.TimeOfDay).Duration() < TimeSpan.FromSeconds(2));
    }

    [Fact]
    public void CommandIsRequestedWhenTheClockReachesItsTime()
    {
        Start();
        Run(4, () => requests.Count > 0);
        Assert.Equal(new[] { "/lamp" }, Paths);
        Assert.True(requests.First().time >= Second(at));
    }

    [Fact]
    public void ButtonsOneToThreeRequestTheFirstThreeUrls()
    {
        Start();
        Scenes.Input("Button1");
        Scenes.Input("Button2");
        Scenes.Input("Button3");
        Run(1);
        // Sorted because the three GETs are sent together and may reach the listener in any order.
        Assert.Equal(new[] { "/door", "/fan", "/lamp" }, Paths.OrderBy(path => path));
    }

    [Fact]
    public void InfoOpensTheProducersPage()
    {
        Start();
        Scenes.Input("Info");
        Assert.Contains("Open URL: http://www.producer.example/httpmatrix.htm", output.ToString());
    }
}
