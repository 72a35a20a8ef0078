using System;
using System.IO;
using UnityEngine.SceneManagement;

// A job on the host's path: the server replacement in-process on a free port with a fresh state, the host's scenes and
// commands over the engine stand-in, the app's own data folder. One instance a test.
public abstract class HostJob : IDisposable
{
    protected readonly string dir = Path.Combine(Path.GetTempPath(), "host-job-" + Guid.NewGuid().ToString("N"));
    protected Server.App server;

    // The app's data folder: one for the process, emptied for each test. The app's file stores keep the path they first
    // see in static fields (a device's never changes), so every test must use the same one.
    public static readonly string AppFolder = Path.Combine(Path.GetTempPath(), "jaltalia-app-" + Environment.ProcessId);
    protected static string App => AppFolder;

    protected HostJob() { if (Directory.Exists(AppFolder)) Directory.Delete(AppFolder, true); }

    // The server on a free port; config replaces its cf.json.
    protected void Serve(string config = null)
    {
        if (config != null) ServeEdited("config.json", _ => config);
        else server = Server.App.Start(0, Server.App.DefaultDataDir, Path.Combine(dir, "state"));
    }

    // The server on a copy of its data in which one file (its path under the data folder) is rewritten by edit.
    protected void ServeEdited(string file, Func<string, string> edit)
    {
        string data = Server.App.DefaultDataDir, copy = Path.Combine(dir, "data");
        foreach (var f in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(copy, Path.GetRelativePath(data, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to, true);
        }
        string edited = Path.Combine(copy, file);
        File.WriteAllText(edited, edit(File.ReadAllText(edited)));
        server = Server.App.Start(0, copy, Path.Combine(dir, "state"));
    }

    protected void Boot(string link = null) { Host.Program.Boot(server.Url, App, link); }

    protected static string Run(params string[] lines)
    {
        var output = new StringWriter();
        foreach (var line in lines) Host.Commands.Run(line, output);
        return output.ToString();
    }

    protected static string LogIn(string id, string password)
    {
        return Run("type canvasLogin/inputFieldId " + id, "type canvasLogin/inputFieldPassword " + password,
            "click canvasLogin/buttonLogin", "show");
    }

    protected static string Scene() { return SceneManager.GetActiveScene().name; }

    // Opens a term with the detail page's start button (LoadQuestionSceneWithResult), through LoadingScene where its
    // images are missing. The bookshelf's licence check keeps the user away from the contents (all licences are
    // expired), so the term is chosen behind it, as a term row does (TermButton.SelectTerm).
    protected static string StartTerm(string workbook, string block, string chapter, string section, string term)
    {
        const string m = "call WorkbooksManager WorkbooksManager.set_Current";
        string shown = Run(m + "WorkBookId " + workbook, m + "BlockId " + block, m + "ChapterId " + chapter, m + "SectionId " + section,
            m + "TermId " + term, "click \"DetailCanvas/DetailBackgroundPanel/DetailPanel/DetailLayoutPanel/DetailHeader/StartButton\"", "wait 1");
        // LoadingScene downloads the images on worker tasks that the frame loop doesn't see: give them real time.
        for (int i = 0; i < 100 && Scene() == "LoadingScene"; i++) { System.Threading.Thread.Sleep(100); Run("wait 0.1"); }
        return shown;
    }

    public virtual void Dispose()
    {
        server?.Dispose();
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }
}
