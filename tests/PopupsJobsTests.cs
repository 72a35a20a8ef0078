using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The StudyScene pop-up, media, handwriting, LaTeX, preview and logging jobs J51–J56, J61, J62 on the host's path.
public class PopupsJobsTests : HostJob
{
    const string Drill = "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01";
    const string Player = "AudioCanvas/AudioContainer/AudioPanel(Clone)/AudioPlayer";

    new static string Run(params string[] lines) { File.AppendAllText("/tmp/popups/out.txt", "> " + string.Join(" | ", lines) + "\n"); var o = HostJob.Run(lines); File.AppendAllText("/tmp/popups/out.txt", string.Join(" | ", lines) + "\n" + o); return o; }

    // Signs in as taro and starts a term of なんでもドリル 1 behind the bookshelf's licence check, as StudyJobsTests does.
    string Study(string block, string chapter, string section, string term)
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        const string m = "call WorkbooksManager WorkbooksManager.set_Current";
        Run(m + "WorkBookId " + Drill, m + "BlockId " + block, m + "ChapterId " + chapter, m + "SectionId " + section, m + "TermId " + term);
        var start = new GameObject("StartButton");
        start.AddComponent<Button>();
        start.AddComponent<LoadQuestionSceneWithResult>().LoadScene();
        // The loading scene downloads the images in real time.
        for (int i = 0; i < 40 && Scene() != "StudyScene"; i++) { Run("wait 0.5"); System.Threading.Thread.Sleep(50); }
        return Run("wait 1", "show");
    }

    // The player's position in seconds, from its time text "m:ss / 0:12" on the screen.
    static int Position(string screen)
    {
        var m = System.Text.RegularExpressions.Regex.Match(screen, "audioTimeDisplay: \"(\\d+):(\\d\\d) / 0:12\"");
        Assert.True(m.Success, screen);
        return int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value);
    }

    // The first question of 書く・選ぶ・述べる has the server's 12-second listening file. Each command lets some frames
    // run after it, so positions are checked within a second.
    [Fact]
    public void J53_TheAudioPlayerPlaysPausesSeeksRepeatsAndChangesSpeed()
    {
        Assert.Equal(0, Position(Study("b1", "c1", "s1", "t1")));
        int played = Position(Run("click playButton", "wait 2", "show"));
        Assert.InRange(played, 2, 3);
        Assert.Equal(played, Position(Run("click pauseButton", "wait 2", "show")));
        // Dragging the knob: it pauses while held and plays from where it is let go.
        Run("pointer seekBar down 0,0", "call seekBar Slider.set_value 1", "pointer seekBar up 0,0");
        int seeked = Position(Run("show"));
        Assert.InRange(seeked, 1, 2);
        Run("call " + Player + " AudioPlayer.ControlSpeed double");
        int fast = Position(Run("show"));
        Assert.InRange(Position(Run("wait 2", "show")) - fast, 4, 7);
        string end = Run("wait 5", "show");
        Assert.Equal(12, Position(end));
        Assert.Contains("replayButton: button", end);
        Assert.InRange(Position(Run("call " + Player + " AudioPlayer.ControlSpeed constant", "click replayButton", "wait 1", "show")), 1, 2);
    }

    // A file that some seconds after the job holds text (the logger posts and writes off the frame loop).
    static string Await(string file, string text)
    {
        for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains(text)); i++) System.Threading.Thread.Sleep(50);
        return File.Exists(file) ? File.ReadAllText(file) : "";
    }

    // A saved token whose date is broken makes the start throw; the logger sends the exception to the server's log,
    // and into the app's log.txt when the server can't be reached.
    [Fact]
    public void J62_AnErrorIsPostedToTheServersLogOrWrittenToLogTxt()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        var token = JsonUtility.FromJson<Jaltalia.AccessToken>(PlayerPrefs.GetString("token"));
        token.expired_at = "someday";
        token.save();
        File.AppendAllText("/tmp/popups/out.txt", "boot2\n");
        Boot();
        File.AppendAllText("/tmp/popups/out.txt", "booted2\n");
        string posted = Await(Path.Combine(dir, "state", "log.jsonl"), "FormatException");
        Assert.Contains("FormatException", posted);
        Assert.Contains("LoginScene2", posted);
        Assert.False(File.Exists(Path.Combine(App, "log.txt")) && File.ReadAllText(Path.Combine(App, "log.txt")).Contains("FormatException"));

        // Stopped off the frame loop's thread: its shutdown awaits would wait for a frame.
        Run("wait 1");
        string url = server.Url;
        File.AppendAllText("/tmp/popups/out.txt", "disposing\n");
        System.Threading.Tasks.Task.Run(server.Dispose).Wait();
        server = null;
        File.AppendAllText("/tmp/popups/out.txt", "disposed\n");
        Host.Program.Boot(url, App);
        File.AppendAllText("/tmp/popups/out.txt", "booted\n");
        Run("click Canvas_CommonDialog/panel/button0");
        string written = Await(Path.Combine(App, "log.txt"), "FormatException");
        Assert.Contains("FormatException", written);
        Assert.Contains("WelcomeScene", written);
    }
}
