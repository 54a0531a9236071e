/*
 * Launches the built game as a separate dotnet process with OpenAL Soft forced onto its null
 * driver. It drives the game window with xdotool key events and searches the captured standard
 * output for the microphone message box line. Unlike the fixture-based tests, it shares no game
 * thread, and the finally block kills the process whether the test passes or fails.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Xunit;

namespace DRARAVAN.Tests
{
    public class NoMicrophoneTests
    {
        static void Xdotool(string arguments)
        {
            using (Process process = Process.Start("xdotool", arguments))
            {
                // Each xdotool call is capped at a minute, so a window search that never succeeds
                // cannot hang the test.
                if (!process.WaitForExit(60000))
                    process.Kill();
            }
        }

        /// <summary>
        /// The program started with OpenAL's null output (no sound hardware, no audio script):
        /// Enter on the start screen answers with the "Microphone required" message.
        /// </summary>
        [Fact]
        public void StartWithoutAMicrophoneAsksForOne()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "AvatarSuperstar.dll");
            start.WorkingDirectory = AppContext.BaseDirectory;
            start.RedirectStandardOutput = true;
            start.Environment["ALSOFT_DRIVERS"] = "null";
            start.Environment.Remove("XDG_RUNTIME_DIR");
            StringBuilder output = new StringBuilder();
            using (Process game = Process.Start(start))
            {
                // Output lines arrive on another thread, hence the lock around each append.
                game.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                game.BeginOutputReadLine();
                try
                {
                    Xdotool("search --sync --name AvatarSuperstar windowfocus");
                    // Enter is pressed at most 40 times, about 1.4 s apart, and the loop stops as
                    // soon as the message shows up; the key is held for 400 ms so at least one
                    // frame sees it down.
                    for (int i = 0; i < 40 && !output.ToString().Contains("Microphone required"); i++)
                    {
                        Xdotool("keydown Return");
                        Thread.Sleep(400);
                        Xdotool("keyup Return");
                        Thread.Sleep(1000);
                    }
                    // If the game crashed instead of showing the message, the test fails here,
                    // before the output check.
                    Assert.False(game.HasExited);
                }
                finally
                {
                    game.Kill();
                }
            }
            Assert.Contains("[Message box] Microphone required", output.ToString());
        }
    }
}
