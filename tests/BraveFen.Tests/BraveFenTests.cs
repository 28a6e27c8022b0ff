/*
 * Runs BraveFen.exe under Mono and checks which Revit add-in manifests it leaves. The test first
 * creates the 2019 and 2021 manifests and removes the 2020 one. It then waits for the 2019 file to
 * disappear, and checks that 2020 is still absent and 2021 untouched. The program is killed if it
 * is still running, and the 2021 file is deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class BraveFenTests
{
    [Fact]
    public void RemovesThePresentOldManifestAndSkipsTheAbsentOne()
    {
        // BraveFen builds its paths with backslashes; MONO_IOMAP=all maps them under Mono.
        string addins = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins");
        string present = Path.Combine(addins, "2019", "sri2019.addin");
        string absent = Path.Combine(addins, "2020", "sri2020.addin");
        string newer = Path.Combine(addins, "2021", "sri2021.addin");
        Directory.CreateDirectory(Path.GetDirectoryName(present));
        Directory.CreateDirectory(Path.GetDirectoryName(newer));
        File.WriteAllText(present, "<RevitAddIns/>");
        File.WriteAllText(newer, "<RevitAddIns/>");
        // The 2020 manifest must not exist, so the program has to skip a manifest that isn't
        // there.
        File.Delete(absent);

        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BraveFen.exe") + "\"") { UseShellExecute = false };
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process program = Process.Start(start))
        {
            try
            {
                // Polls every 100 ms, at most 1200 times (about two minutes), and stops early once
                // the 2019 manifest is gone or the program has exited.
                for (int i = 0; i < 1200 && File.Exists(present) && !program.HasExited; i++)
                    Thread.Sleep(100);
                Assert.False(File.Exists(present));
                Assert.False(File.Exists(absent));
                Assert.True(File.Exists(newer));
            }
            finally
            {
                // The program may still be running after the asserts, so it is killed here rather
                // than left behind.
                if (!program.HasExited)
                    program.Kill();
                File.Delete(newer);
            }
        }
    }
}
