/*
 * Checks what both screens show once a game starts: each side's colour, black to move, the
 * opponent's name, a running time counter and an empty board.
 */
using Xunit;

public class GameTests
{
    [Fact]
    public void GameStartShowsOpponentColoursTurnAndTime()
    {
        var session = Session.Game();
        Assert.Equal("黑子", session.Text("A", "txt_myChess"));
        Assert.Equal("白子", session.Text("B", "txt_myChess"));
        Assert.Equal("黑子", session.Text("A", "txt_current"));
        Assert.Equal("黑子", session.Text("B", "txt_current"));
        Assert.StartsWith("user", session.Text("B", "txt_name"));
        int before = int.Parse(session.Text("A", "txt_timeCost"));
        session.Do("A wait 3");
        Assert.Equal(before + 4, int.Parse(session.Text("A", "txt_timeCost")));
        // No stone has been placed yet, so face 5 is empty.
        Assert.Equal('.', session.Stone("B", 5, 0, 5));
    }
}
