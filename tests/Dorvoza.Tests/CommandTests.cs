/*
 * Runs Command.Execute with /bin/sh command lines, so these tests need a POSIX shell. They check
 * the Exited and ErrorOccured events: the exit code, the environment reaching the child,
 * overlapping runs, a missing program and a disabled command.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Dorvoza.Tests
{
    /// <summary>
    /// The event commands that Page7's test buttons run through Command.Execute.
    /// </summary>
    public class CommandTests
    {
        [Fact]
        public void CommandRunsWithEventEnvironmentAndReportsExit()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dorvoza-command-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The shell writes the variable into a file in WorkingDirectory, proving it reached
            // the child, then exits with 3.
            var cmd = new Command() { IsEnabled = true, WorkingDirectory = dir, Text = "/bin/sh -c \"echo $LORBETIA_CAMERA_NAME > name.txt; exit 3\"" };
            cmd.EnvilonmentVariables.Add("LORBETIA_CAMERA_NAME", "Entrance");
            CommandExecArgs exit = null;
            var done = new ManualResetEvent(false);
            // Exited may arrive on another thread, so the test waits on the event for up to 10
            // seconds.
            cmd.Exited += (s, e) => { exit = e; done.Set(); };

            Assert.True(cmd.Execute());
            Assert.True(done.WaitOne(10000));
            Assert.Equal(3, exit.Result);
            Assert.Equal("Entrance", File.ReadAllText(Path.Combine(dir, "name.txt")).Trim());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void OverlappingRunsEachReportTheirOwnExitCode()
        {
            var cmd = new Command() { IsEnabled = true, WorkingDirectory = Path.GetTempPath(), Text = "/bin/sh -c \"sleep 1; exit 3\"" };
            var codes = new System.Collections.Generic.List<int>();
            var done = new CountdownEvent(2);
            cmd.Exited += (s, e) => { lock (codes) codes.Add(e.Result); done.Signal(); };

            Assert.True(cmd.Execute());
            // The first run is still sleeping when Text changes, so both processes run at once.
            // The sorted codes 3 and 4 show that each run reports its own exit code.
            cmd.Text = "/bin/sh -c \"exit 4\"";
            Assert.True(cmd.Execute());
            Assert.True(done.Wait(10000));
            codes.Sort();
            Assert.Equal(new[] { 3, 4 }, codes);
        }

        [Fact]
        public void MissingProgramReportsErrorAndDisabledRunsNothing()
        {
            var cmd = new Command() { IsEnabled = true, WorkingDirectory = Path.GetTempPath(), Text = "/nonexistent/dorvoza-command -x" };
            CommandExecArgs error = null;
            cmd.ErrorOccured += (s, e) => error = e;
            // A program that cannot start makes Execute return false and raise ErrorOccured with
            // Result -1.
            Assert.False(cmd.Execute());
            Assert.Equal(-1, error.Result);

            error = null;
            cmd.IsEnabled = false;
            // A disabled command returns true without starting anything or raising an error.
            Assert.True(cmd.Execute());
            Assert.Null(error);
        }
    }
}
