using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// The tests share the process's WINSTUB_DIR, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A state folder for the stand-ins (WINSTUB_DIR of this process and of the programs it starts).
/// </summary>
sealed class StubMachine : IDisposable
{
    public const string Reader = "1 USB\\VID_138A&PID_0050\\5&2A1B&0&1\n";
    public const string SecondReader = "2 USB\\VID_138A&PID_0050\\5&2A1B&0&2\n";
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "winstub-" + Guid.NewGuid().ToString("N"));
    int swipes;

    public StubMachine()
    {
        Directory.CreateDirectory(Path.Combine(Dir, "swipes"));
        Environment.SetEnvironmentVariable("WINSTUB_DIR", Dir);
    }

    public void Write(string file, string text)
    {
        File.WriteAllText(Path.Combine(Dir, file), text);
    }

    public string Read(string file)
    {
        return File.ReadAllText(Path.Combine(Dir, file)).Trim();
    }

    /// <summary>
    /// Puts a swipe in swipes/ and waits until the stand-in has delivered it.
    /// </summary>
    public void Swipe(string swipe)
    {
        string name = Path.Combine(Dir, "swipes", (++swipes).ToString("D4"));
        Write("swipes/.next", swipe + "\n");
        File.Move(Path.Combine(Dir, "swipes/.next"), name);
        Until(() => !File.Exists(name), "swipe " + swipe + " delivered");
    }

    /// <summary>
    /// Starts mono with the program and its arguments on this folder, collecting its stderr.
    /// </summary>
    public Child Start(params string[] arguments)
    {
        return new Child("mono", arguments);
    }

    /// <summary>
    /// Calls a program's MiniDumpToFile twice on one file: two whole dumps must follow each other.
    /// </summary>
    public void AssertTwoDumps(Action<string> miniDumpToFile)
    {
        string file = Path.Combine(Dir, "dump.dat");
        miniDumpToFile(file);
        long one = new FileInfo(file).Length;
        miniDumpToFile(file);
        byte[] dumps = File.ReadAllBytes(file);
        Assert.True(one > 0);
        Assert.Equal(2 * one, dumps.Length);
        Assert.Equal("MDMP", Encoding.ASCII.GetString(dumps, 0, 4));
        Assert.Equal("MDMP", Encoding.ASCII.GetString(dumps, (int)one, 4));
    }

    public static void Until(Func<bool> condition, string what)
    {
        DateTime end = DateTime.Now.AddSeconds(30);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out waiting for " + what);
            Thread.Sleep(20);
        }
    }

    public void Dispose()
    {
        Directory.Delete(Dir, true);
    }
}

/// <summary>
/// A program started by a test; ended, if it still runs, when disposed.
/// </summary>
sealed class Child : IDisposable
{
    readonly Process process = new Process();
    readonly StringBuilder output = new StringBuilder();

    public Child(string program, params string[] arguments)
    {
        process.StartInfo = new ProcessStartInfo(program, string.Join(" ", arguments))
        {
            UseShellExecute = false,
            RedirectStandardError = true
        };
        process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
        process.Start();
        process.BeginErrorReadLine();
    }

    public string Output
    {
        get { lock (output) return output.ToString(); }
    }

    public bool HasExited
    {
        get { return process.HasExited; }
    }

    public int Count(string text)
    {
        string all = Output;
        int count = 0;
        for (int i = all.IndexOf(text); i >= 0; i = all.IndexOf(text, i + text.Length))
            count++;
        return count;
    }

    /// <summary>
    /// Waits until the text has appeared count times on stderr.
    /// </summary>
    public void WaitFor(string text, int count = 1)
    {
        StubMachine.Until(() => Count(text) >= count, "\"" + text + "\" in:\n" + Output);
    }

    public int WaitForExit()
    {
        Assert.True(process.WaitForExit(30000), "the program did not end:\n" + Output);
        process.WaitForExit();
        return process.ExitCode;
    }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill();
        process.WaitForExit();
        process.Dispose();
    }
}
