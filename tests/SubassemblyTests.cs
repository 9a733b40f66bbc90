/*
 * Tests the subassembly DLL by running the example host under mono in a fresh temporary folder and
 * checking its combined output and exit code. NewFolder copies the host, the DLL and the proxy
 * template into a new folder, Run starts the host with a space-separated list of method names, and
 * Edit rewrites the template text and its write time. The facts cover generating the proxy DLL,
 * rebuilding it only for a newer template, reusing it when the template is gone, and failing on a
 * template that does not compile.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class SubassemblyTests
{
    const string Proxy = "ed2fffbfd2054a52a8d05e2be4537596_Proxy.dll";

    // The static constructor runs once a process, so each run is a host process in its own folder.
    static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        foreach (string file in new[] { "Host.exe", "RStO12_Tafel_1_Zeile_2_2_V2019_1.dll", "ProxyDllTemplate.tpl" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
        return folder;
    }

    static string Run(string folder, string methods, out int exitCode)
    {
        var start = new ProcessStartInfo("mono", "Host.exe " + methods)
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using (Process host = Process.Start(start))
        {
            // Stderr is drained asynchronously while stdout is read to the end, so neither pipe
            // fills and stalls the host; the result is all of stdout followed by all of stderr,
            // not interleaved.
            var error = host.StandardError.ReadToEndAsync();
            string output = host.StandardOutput.ReadToEnd() + error.Result;
            host.WaitForExit();
            exitCode = host.ExitCode;
            return output;
        }
    }

    static void Edit(string folder, string insert, DateTime time)
    {
        string template = Path.Combine(folder, "ProxyDllTemplate.tpl");
        // Every WriteLine string literal in the template gets the insert as a prefix, so a proxy
        // rebuilt from it prints lines starting with that text.
        File.WriteAllText(template, File.ReadAllText(template).Replace("WriteLine(\"", "WriteLine(\"" + insert));
        File.SetLastWriteTime(template, time);
    }

    [Fact]
    public void FourCallsReachTheProxy()
    {
        string folder = NewFolder();
        string output = Run(folder, "GetLogicalNames GetInputParameters GetOutputParameters Draw", out int exitCode);

        Assert.Equal(0, exitCode);
        Assert.True(File.Exists(Path.Combine(folder, Proxy)));
        string[] expected = new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" };
        // Each invoked method yields one line, in call order; Trim drops the trailing newline so
        // no empty last element appears.
        Assert.Equal(Array.ConvertAll(expected, m => "RStO12_Tafel_1_Zeile_2_2_V2019_1." + m + " ed2fffbfd2054a52a8d05e2be4537596 13.0.613.0"),
            output.Trim().Split('\n'));
    }

    [Fact]
    public void ProxyIsRebuiltOnlyWhenTheTemplateIsNewer()
    {
        string folder = NewFolder();
        Run(folder, "Draw", out _);
        DateTime proxyTime = File.GetLastWriteTime(Path.Combine(folder, Proxy));

        // Two seconds past the proxy's time makes the template newer, so the proxy is rebuilt and
        // its output begins with "newer ".
        Edit(folder, "newer ", proxyTime.AddSeconds(2));
        Assert.StartsWith("newer ", Run(folder, "Draw", out _));

        proxyTime = File.GetLastWriteTime(Path.Combine(folder, Proxy));
        // An equal write time is not newer, so the proxy stays as built and still prints "newer "
        // rather than "same time ".
        Edit(folder, "same time ", proxyTime);
        Assert.StartsWith("newer ", Run(folder, "Draw", out _));
    }

    [Fact]
    public void TemplateGoneKeepsTheExistingProxy()
    {
        string folder = NewFolder();
        Run(folder, "Draw", out _);
        // The first run built the proxy, so this run must work from that file alone.
        File.Delete(Path.Combine(folder, "ProxyDllTemplate.tpl"));

        string output = Run(folder, "Draw", out int exitCode);

        Assert.Equal(0, exitCode);
        Assert.Equal("RStO12_Tafel_1_Zeile_2_2_V2019_1.Draw ed2fffbfd2054a52a8d05e2be4537596 13.0.613.0", output.Trim());
    }

    [Fact]
    public void TemplateThatDoesNotCompileFails()
    {
        string folder = NewFolder();
        // Replaced before any run, so the first proxy build has to compile this text.
        File.WriteAllText(Path.Combine(folder, "ProxyDllTemplate.tpl"), "not C#");

        string output = Run(folder, "Draw", out int exitCode);

        Assert.NotEqual(0, exitCode);
        Assert.Contains("Failed to compile assembly from source!", output);
    }
}
