using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

// Runs the built Player (pack, run) and the server stand-in as separate processes; the game never loads into the test process.
public sealed class GameProcess : IDisposable
{
    public static readonly string Repo = Path.GetFullPath(typeof(GameProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value);
    static readonly Lazy<string> packed = new Lazy<string>(() => Pack(NewTemp("pack")));

    readonly Process proc;
    readonly StringBuilder output = new StringBuilder();

    // One pack per test run, shared by every test (read only).
    public static string Packed => packed.Value;

    // A built exe of the solution: <artifacts>/bin/<name>/<config>/ or <repo>/stubs/<name>/bin/<Config>/<tfm>/, found from the test assembly's folder.
    static string Dll(string name)
    {
        var d = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
        string artifacts = Path.Combine(d.Parent.Parent.FullName, name, d.Name, name + ".dll");
        return File.Exists(artifacts) ? artifacts : Path.Combine(Repo, "stubs", name, "bin", d.Parent.Name, d.Name, name + ".dll");
    }

    // Temp folders of this test run, removed when the run ends (and those of earlier runs that ended too soon, when the next starts).
    static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "mq-tests-" + Environment.ProcessId);
    static GameProcess()
    {
        foreach (string d in Directory.GetDirectories(Path.GetTempPath(), "mq-tests-*"))
        {
            if (!int.TryParse(Path.GetFileName(d).Substring(9), out int pid) || !Process.GetProcesses().Any(x => x.Id == pid))
            {
                Remove(d);
            }
        }
        Directory.CreateDirectory(TempRoot);
        AppDomain.CurrentDomain.ProcessExit += (s, e) => Remove(TempRoot);
    }

    static void Remove(string dir)
    {
        try
        {
            Directory.Delete(dir, true);
        }
        catch (IOException)
        {
        }
    }
    public static string NewTemp(string tag) => Directory.CreateDirectory(Path.Combine(TempRoot, tag + "-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;

    public static string Pack(string outDir, params string[] options)
    {
        using var p = new GameProcess(Dll("Player"), null, new[] { "pack", outDir }.Concat(options).ToArray());
        string log = p.Finish(60);
        Assert.True(p.proc.ExitCode == 0, "pack failed: " + log);
        return outDir;
    }

    // A fresh data root holding the packed player files.
    public static string NewData()
    {
        string data = NewTemp("data"), from = Path.Combine(Packed, "player");
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string dest = Path.Combine(data, Path.GetRelativePath(from, f));
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(f, dest);
        }
        return data;
    }

    // A loopback URL where nothing listens (a free port).
    public static string DeadUrl()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return "http://127.0.0.1:" + port;
    }

    // An update server only: serves the packed files under /ttcg_app/ and answers 503 to everything else (the game API failing).
    public static HttpListener FilesOnly(string root, out string url)
    {
        url = DeadUrl();
        return Listen(url, c =>
        {
            string path = c.Request.Url.AbsolutePath, file = Path.Combine(root, "server", path.TrimStart('/'));
            if (path.StartsWith("/ttcg_app/") && File.Exists(file))
            {
                c.Response.OutputStream.Write(File.ReadAllBytes(file));
            }
            else
            {
                c.Response.StatusCode = 503;
            }
            c.Response.Close();
        });
    }

    // Listens at url and hands each request to handle on a background thread, until the listener is closed.
    public static HttpListener Listen(string url, Action<HttpListenerContext> handle)
    {
        var l = new HttpListener();
        l.Prefixes.Add(url + "/");
        l.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext c;
                try
                {
                    c = l.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                handle(c);
            }
        }) { IsBackground = true }.Start();
        return l;
    }

    public string Url { get; private set; }
    public string Root { get; private set; }

    public static GameProcess Server(string root, params string[] options)
    {
        var p = new GameProcess(Dll("Server"), null, new[] { "--root", Path.Combine(root, "server"), "--port", "0" }.Concat(options).ToArray());
        string line = p.WaitFor("listening on ", 30).Split('\n').First(l => l.StartsWith("listening on "));
        p.Url = line.Substring("listening on ".Length).Trim();
        p.Root = Path.Combine(root, "server");
        return p;
    }

    public static GameProcess Player(string data, string url) => new GameProcess(Dll("Player"), url, "run", "--data", data);

    // Boots the player, types the commands, ends stdin (= quit) and returns everything it printed.
    public static string Run(string data, string url, string commands)
    {
        using var p = Player(data, url);
        p.Send(commands);
        return p.Finish();
    }

    GameProcess(string dll, string redirect, params string[] args)
    {
        var si = new ProcessStartInfo("dotnet") { WorkingDirectory = Repo, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        si.ArgumentList.Add(dll);
        foreach (string a in args) si.ArgumentList.Add(a);
        if (redirect != null)
        {
            si.Environment["UNITY_NET_REDIRECT"] = redirect;
        }
        proc = new Process { StartInfo = si };
        DataReceivedEventHandler add = (s, e) =>
        {
            if (e.Data != null)
            {
                lock (output) output.Append(e.Data).Append('\n');
            }
        };
        proc.OutputDataReceived += add;
        proc.ErrorDataReceived += add;
        proc.Start();
        proc.BeginOutputReadLine();
        proc.BeginErrorReadLine();
    }

    public string Output
    {
        get
        {
            lock (output) return output.ToString();
        }
    }

    public void Send(string commands)
    {
        foreach (string line in commands.Split('\n')) proc.StandardInput.WriteLine(line.Trim());
        proc.StandardInput.Flush();
    }

    // Waits until the output holds the text; fails with the output so far after the timeout.
    public string WaitFor(string text, int seconds = 20)
    {
        for (var sw = Stopwatch.StartNew(); sw.Elapsed.TotalSeconds < seconds; Thread.Sleep(50))
        {
            if (Output.Contains(text))
            {
                return Output;
            }
        }
        Assert.Fail("timed out waiting for \"" + text + "\"; output:\n" + Output);
        return null;
    }

    // Types `screen` every 0.3 s until a later screen (or log line) holds the text; returns the output.
    public string Poll(string text, int seconds = 20)
    {
        int from = Output.Length;
        for (var sw = Stopwatch.StartNew(); sw.Elapsed.TotalSeconds < seconds; Thread.Sleep(300))
        {
            if (Output.IndexOf(text, from, StringComparison.Ordinal) >= 0)
            {
                return Output;
            }
            Send("screen");
        }
        Assert.Fail("no screen showed \"" + text + "\" within " + seconds + " s; output:\n" + Output);
        return null;
    }

    // Ends stdin and waits for the exit (killed after the timeout); returns the whole output.
    public string Finish(int seconds = 30)
    {
        try
        {
            proc.StandardInput.Close();
        }
        catch (IOException)
        {
        }
        if (!proc.WaitForExit(seconds * 1000))
        {
            proc.Kill(true);
            Assert.Fail("did not exit within " + seconds + " s; output:\n" + Output);
        }
        proc.WaitForExit();
        return Output;
    }

    public void Dispose()
    {
        if (!proc.HasExited)
        {
            proc.Kill(true);
            proc.WaitForExit(5000);
        }
        proc.Dispose();
    }
}
