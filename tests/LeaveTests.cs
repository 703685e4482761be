/*
 * Checks leaving: quitting ends one player's program while the other can still join, a dropped
 * connection sends both players back to the menu, and the trial limit quits both.
 */
using Xunit;

public class LeaveTests
{
    [Fact]
    public void QuitEndsTheProgramAndTheOtherPlayerGoesOn()
    {
        var session = new Session();
        Assert.Equal("A quit", session.Do("A press btn_quit").Trim());
        Assert.Equal("", session.Do("A show"));
        session.Do("B press btn_join");
        Assert.Equal("已加入房间", session.Text("B", "txt_debug"));
    }

    [Fact]
    public void DroppedPlayerAndOpponentReturnToTheMenu()
    {
        var session = Session.Game();
        session.Do("A drop");
        Assert.Equal("已连接", session.Text("A", "txt_debug"));
        Assert.Equal("已连接", session.Text("B", "txt_debug"));
    }

    [Fact]
    public void TrialQuitsTenMinutesAfterTheMenuStarted()
    {
        var session = new Session();
        // The session has already run 0.5 s, so both stay up at 590.5 s and have quit by 610.5 s.
        Assert.Equal("", session.Do("A wait 590"));
        var output = session.Do("A wait 20");
        Assert.Contains("A quit", output);
        Assert.Contains("B quit", output);
    }

    [Fact]
    public void TrialCountsFromTheGameSceneStart()
    {
        var session = new Session(1);
        session.Do("A wait 300", "A press btn_join", "B press btn_join");
        // Here 300 s in the menu plus 595 s would pass ten minutes, yet nothing happens, so the
        // count restarted when the game scene began.
        Assert.Equal("", session.Do("A wait 595"));
        var output = session.Do("A wait 10");
        Assert.Contains("A quit", output);
        Assert.Contains("B quit", output);
    }
}
