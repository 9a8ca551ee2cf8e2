using System.Linq;
using BioControl;
using winbioclasses;
using Xunit;

public class TouchControlTests
{
    const string Led = "control 0x443114 value ";
    static readonly string Exe = typeof(TouchControl).Assembly.Location;

    [Fact]
    public void BioCtlCodeBuildsBufferedBiometricIoctls()
    {
        Assert.Equal(0x440020u, Functions.BIO_CTL_CODE(8));
        Assert.Equal(0x443114u, Functions.BIO_CTL_CODE(3141));
    }

    /// <summary>
    /// Starts BioControl on one reader and waits until it has set the LED idle and registered its
    /// window.
    /// </summary>
    static Child Start(StubMachine machine)
    {
        machine.Write("readers", StubMachine.Reader);
        Child program = machine.Start(Exe, "ytidilav");
        program.WaitFor(Led + "1");
        program.WaitFor("registered for session notifications");
        return program;
    }

    /// <summary>
    /// Sends the events and checks the LED states that the program sets after them.
    /// </summary>
    static void Expect(Child program, string states, params string[] events)
    {
        int before = program.Count(Led);
        foreach (string name in events)
        {
            using (Child winevent = new Child("winevent", name))
                Assert.Equal(0, winevent.WaitForExit());
        }
        program.WaitFor(Led, before + states.Length);
        string set = string.Concat(program.Output.Split('\n').Where(line => line.Contains(Led)).Skip(before)
            .Select(line => line.Trim().Substring(line.IndexOf(Led) + Led.Length)));
        Assert.Equal(states, set);
    }

    [Fact]
    public void LedFollowsSessionAndPowerEvents()
    {
        using (StubMachine machine = new StubMachine())
        using (Child program = Start(machine))
        {
            Expect(program, "2", "session-lock");
            Expect(program, "1", "session-unlock");
            Expect(program, "1", "suspend", "session-lock", "session-unlock");
            Expect(program, "2", "session-logoff");
            Expect(program, "1", "query-end-session-shutdown", "session-logon");
            Expect(program, "2", "query-end-session-logoff");
        }
    }

    [Fact]
    public void ReaderPluggedAgainIsSetIdle()
    {
        using (StubMachine machine = new StubMachine())
        using (Child program = Start(machine))
        {
            int counted = program.Count("device information set");
            machine.Write("readers", "");
            using (Child winevent = new Child("winevent", "device-removal"))
                Assert.Equal(0, winevent.WaitForExit());
            program.WaitFor("device information set", counted + 1);
            machine.Write("readers", StubMachine.Reader);
            Expect(program, "1", "device-arrival");
        }
    }

    [Fact]
    public void WithoutTheArgumentItExitsAtOnce()
    {
        using (StubMachine machine = new StubMachine())
        using (Child program = machine.Start(Exe))
        {
            Assert.Equal(0, program.WaitForExit());
        }
    }

    [Fact]
    public void GetDeviceByNameCountsThePresentReaders()
    {
        using (StubMachine machine = new StubMachine())
        {
            Assert.Equal(0u, ManageEvents.GetDeviceByName());
            machine.Write("readers", StubMachine.Reader + StubMachine.SecondReader);
            Assert.Equal(2u, ManageEvents.GetDeviceByName());
        }
    }

    [Fact]
    public void MiniDumpToFileAppendsEachDump()
    {
        using (StubMachine machine = new StubMachine())
        {
            machine.AssertTwoDumps(TouchControl.MiniDumpToFile);
        }
    }
}
