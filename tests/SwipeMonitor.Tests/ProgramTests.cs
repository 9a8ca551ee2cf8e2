using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using SwipeMonitor;
using winbioclasses;
using Xunit;
using static winbiowrapper.Types;

/// <summary>
/// SwipeMonitor on the stand-ins: user 1000 is logged on, users 1000 (finger 7) and 1001 (finger 2)
/// are enrolled, and reader 1 is present.
/// </summary>
public class ProgramTests
{
    const string LoggedOn = "S-1-5-21-1-2-3-1000";
    const string Other = "S-1-5-21-1-2-3-1001";
    static readonly string Exe = typeof(Program).Assembly.Location;
    static volatile bool swiped;

    static StubMachine Machine()
    {
        StubMachine machine = new StubMachine();
        machine.Write("readers", StubMachine.Reader);
        machine.Write("enrolled", LoggedOn + " 7\n" + Other + " 2\n");
        machine.Write("user", LoggedOn + "\n");
        return machine;
    }

    /// <summary>
    /// Runs Main in this process, as the program starts it.
    /// </summary>
    static Thread StartMain()
    {
        MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        Thread thread = new Thread(() => main.Invoke(null, new object[] { new[] { "ytidilav" } })) { IsBackground = true };
        thread.Start();
        return thread;
    }

    [Fact]
    public void SwipeByAnotherEnrolledUserLogsThatUserOnAndEnds()
    {
        using (StubMachine machine = Machine())
        {
            machine.Write("swipes/0001", "1 " + Other + " 2\n");
            BioEventMonitorEventArgs raised = null;
            EventHandler<BioEventMonitorEventArgs> handler = (sender, e) => raised = e;
            Program.MonitorBioEvent += handler;
            try
            {
                Assert.True(StartMain().Join(30000), "Main did not end");
            }
            finally
            {
                Program.MonitorBioEvent -= handler;
            }
            Assert.Equal(Other, machine.Read("user"));
            Assert.Equal(Other, raised.UnclaimedIdentity.SID);
            Assert.Equal(FingerPos.RH_INDEX, raised.Finger);
            Assert.Equal(1u, raised.UnitID);
        }
    }

    [Fact]
    public void SwipeByTheLoggedOnUserRestartsMonitoring()
    {
        using (StubMachine machine = Machine())
        using (Child program = machine.Start(Exe, "ytidilav"))
        {
            machine.Swipe("1 " + LoggedOn + " 7");
            program.WaitFor("event monitor registered", 2);
            Assert.False(program.HasExited);

            machine.Swipe("1 " + Other + " 2");
            Assert.Equal(0, program.WaitForExit());
            Assert.Equal(Other, machine.Read("user"));
        }
    }

    [Fact]
    public void MainSeesTheSwipeLoggedOnlyOnceSameUserIsKnown()
    {
        using (StubMachine machine = Machine())
        {
            machine.Write("swipes/0001", "1 " + LoggedOn + " 7\n");
            swiped = false;
            EventHandler<BioEventMonitorEventArgs> handler = (sender, e) => swiped = true;
            Program.MonitorBioEvent += handler;
            try
            {
                Thread thread = StartMain();
                // Watches the flags as Main's wait loop does, from the swipe on.
                Stopwatch watch = Stopwatch.StartNew();
                while (!(swiped && Volatile.Read(ref Program.logged)) && watch.Elapsed.TotalSeconds < 30)
                {
                }
                bool sameUser = Program.sameUser;
                StubMachine.Until(() => !Program.logged, "Main to start waiting again");
                machine.Swipe("1 " + Other + " 2");
                Assert.True(thread.Join(30000), "Main did not end");
                Assert.True(sameUser, "logged was set before sameUser");
            }
            finally
            {
                Program.MonitorBioEvent -= handler;
            }
        }
    }

    [Fact]
    public void CancelRestartsAndFailedSwipesKeepWaiting()
    {
        using (StubMachine machine = Machine())
        using (Child program = machine.Start(Exe, "ytidilav"))
        {
            machine.Swipe("cancel");
            program.WaitFor("event monitor registered", 2);

            machine.Swipe("1 " + Other + " 5");
            machine.Swipe("2 " + Other + " 2");
            machine.Write("readers", "");
            machine.Swipe("1 " + Other + " 2");
            program.WaitFor("Clean up in event monitor call back", 4);

            Assert.Equal(1, program.Count("No sensors found"));
            Assert.Equal(2, program.Count("event monitor registered"));
            Assert.False(program.HasExited);
            Assert.Equal(LoggedOn, machine.Read("user"));
        }
    }

    [Fact]
    public void WithoutTheArgumentItExitsAtOnce()
    {
        using (StubMachine machine = Machine())
        using (Child program = machine.Start(Exe))
        {
            Assert.Equal(0, program.WaitForExit());
        }
    }

    [Fact]
    public void MiniDumpToFileAppendsEachDump()
    {
        using (StubMachine machine = new StubMachine())
        {
            machine.AssertTwoDumps(Program.MiniDumpToFile);
        }
    }
}
