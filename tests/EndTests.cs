/*
 * Plays short games through Session and checks how they end: a score count opened with
 * btn_calculate and closed again, an end by count that only the player to move can call, a
 * resignation with btn_lose, and the way from the win panel back to the menu and a new match.
 */
using Xunit;

// A is black: black plays first.
public class EndTests
{
    [Fact]
    public void CountShowsBothScoresUntilClosed()
    {
        var session = Session.Game();
        session.Do("A click 0 2 2", "B click 0 4 4", "A press btn_calculate");
        // Scores are compared as shown text, so a change to number formatting breaks these checks
        // just as a change to the count would.
        Assert.Equal("-2.75", session.Text("A", "txt_blackScore"));
        Assert.Equal("4.75", session.Text("A", "txt_whiteScore"));
        session.Do("A press btn_closeScore");
        Assert.Null(session.Text("A", "txt_blackScore"));
    }

    [Fact]
    public void EndByCountOnYourTurnNamesTheHigherScoreWinner()
    {
        var session = Session.Game();
        foreach (var (x, y) in new[] { (1, 2), (1, 3), (4, 2), (4, 3), (2, 1), (3, 1), (2, 4), (3, 4) })
            session.Do($"A click 0 {x} {y}", "B press btn_giveUp");
        session.Do("B press btn_gameOver");
        // After eight rounds of A playing and B passing, it is A's turn, so B's request ends
        // nothing and no win text appears.
        Assert.Null(session.Text("B", "txt_win"));
        session.Do("A press btn_gameOver");
        Assert.Equal("您胜利了！", session.Text("A", "txt_win"));
        Assert.Equal("您失败了", session.Text("B", "txt_win"));
        Assert.Equal("黑子：8.25 / 白子：3.75", session.Text("B", "txt_panel_over_score"));
    }

    [Fact]
    public void ResignGivesTheOpponentTheWinWithoutScores()
    {
        var session = Session.Game();
        session.Do("A press btn_lose");
        Assert.Equal("您失败了", session.Text("A", "txt_win"));
        Assert.Equal("您胜利了！", session.Text("B", "txt_win"));
        // A resignation leaves the score line shown but empty.
        Assert.Equal("", session.Text("A", "txt_panel_over_score"));
    }

    [Fact]
    public void WinPanelLeadsBackToTheMenuForANewMatch()
    {
        var session = Session.Game();
        session.Do("A press btn_lose", "A press btn_win", "B press btn_win");
        Assert.Equal("已连接", session.Text("A", "txt_debug"));
        Assert.Equal("已连接", session.Text("B", "txt_debug"));
        session.Do("B press btn_join", "A press btn_join");
        Assert.Equal("黑子", session.Text("A", "txt_current"));
        Assert.Equal("黑子", session.Text("B", "txt_current"));
    }
}
