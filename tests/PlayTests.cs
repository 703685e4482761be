/*
 * Checks play on the cube's faces as both players see them: stones placed in turn on empty points,
 * capture, the ko and suicide rules, passing, turning the cube and the neighbour links between
 * grids.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// A is black: black plays first.
public class PlayTests
{
    [Fact]
    public void StonePlacedOnBothBoardsOnlyOnYourTurnAndOnAnEmptyPoint()
    {
        var session = Session.Game();
        session.Do("A click 0 2 2");
        Assert.Equal('X', session.Stone("A", 0, 2, 2));
        Assert.Equal('X', session.Stone("B", 0, 2, 2));
        Assert.Equal("白子", session.Text("A", "txt_current"));
        Assert.Equal("1", session.Text("B", "txt_blackCounter"));
        // It is now white's turn, so B's click on a taken point and A's click out of turn both
        // leave the board unchanged.
        session.Do("B click 0 2 2", "A click 0 3 3");
        Assert.Equal('X', session.Stone("B", 0, 2, 2));
        Assert.Equal('.', session.Stone("B", 0, 3, 3));
        Assert.Equal("白子", session.Text("B", "txt_current"));
        Assert.Equal("0", session.Text("A", "txt_whiteCounter"));
    }

    [Fact]
    public void StoneWithoutLibertiesIsCapturedOnBothBoards()
    {
        var session = Session.Game();
        // Black closes off the white stone at (2, 2) on all four sides while white passes, so the
        // stone is removed.
        session.Do("A click 0 1 2", "B click 0 2 2", "A click 0 3 2", "B press btn_giveUp", "A click 0 2 1", "B press btn_giveUp", "A click 0 2 3");
        Assert.Equal('.', session.Stone("A", 0, 2, 2));
        Assert.Equal('.', session.Stone("B", 0, 2, 2));
        Assert.Equal("0", session.Text("B", "txt_whiteCounter"));
        Assert.Equal("4", session.Text("A", "txt_blackCounter"));
    }

    [Fact]
    public void KoRetakeIsRefused()
    {
        var session = Session.Game();
        session.Do("A click 0 1 2", "B click 0 2 2", "A click 0 2 1", "B click 0 4 2", "A click 0 2 3", "B click 0 3 1",
            "A click 0 5 5", "B click 0 3 3", "A click 0 3 2");
        Assert.Equal('.', session.Stone("B", 0, 2, 2));
        // Retaking at (2, 2) would at once take back the black stone at (3, 2), so the move is
        // refused and white stays to move.
        session.Do("B click 0 2 2");
        Assert.Equal('.', session.Stone("B", 0, 2, 2));
        Assert.Equal('X', session.Stone("A", 0, 3, 2));
        Assert.Equal("白子", session.Text("B", "txt_current"));
    }

    [Fact]
    public void SuicideIsRefused()
    {
        var session = Session.Game();
        session.Do("A click 0 1 2", "B press btn_giveUp", "A click 0 3 2", "B press btn_giveUp", "A click 0 2 1", "B press btn_giveUp",
            "A click 0 2 3", "B click 0 2 2");
        Assert.Equal('.', session.Stone("A", 0, 2, 2));
        Assert.Equal("白子", session.Text("B", "txt_current"));
    }

    [Fact]
    public void RotateTurnsTheCubeOnlyOnYourTurn()
    {
        var session = Session.Game();
        // Unturned, a click on the far face hits the face 0 grid in front of it.
        session.Do("B hold btn_rotate0 6", "A click 2 2 2", "B click 2 2 4");
        Assert.Equal('X', session.Stone("A", 0, 3, 2));
        Assert.Equal('O', session.Stone("A", 0, 3, 4));
        // The arrow lies over the cube: holding it places no stone.
        session.Do("A hold btn_rotate0 6");
        Assert.Equal("黑子", session.Text("A", "txt_current"));
        // Now that A has turned the cube, a click on face 2 puts the stone on face 2 itself, as
        // B's board shows.
        session.Do("A click 2 1 1");
        Assert.Equal('X', session.Stone("B", 2, 1, 1));
    }

    [Fact]
    public void PassHandsTheTurnOver()
    {
        var session = Session.Game();
        session.Do("A press btn_giveUp");
        Assert.Equal("白子", session.Text("B", "txt_current"));
        session.Do("A press btn_giveUp");
        Assert.Equal("白子", session.Text("A", "txt_current"));
    }

    [Fact]
    public void EveryGridHasFourNeighboursThatHaveItBack()
    {
        var session = Session.Game();
        // Setting Engine.Current to A's game makes FindObjectOfType return A's ModelMgr.
        Engine.Current = session.Host.Players["A"];
        var model = Object.FindObjectOfType<ModelMgr>();
        var grids = model.faces.SelectMany(f => f.grids.Values).ToList();
        // Six faces of 36 grids each give 216.
        Assert.Equal(216, grids.Count);
        foreach (var grid in grids)
        {
            var neighbours = model.GetNeighbors(grid);
            Assert.Equal(4, neighbours.Distinct().Count());
            Assert.DoesNotContain(grid, neighbours);
            // The links must run both ways, across the cube's edges too.
            Assert.All(neighbours, n => Assert.Contains(grid, model.GetNeighbors(n)));
        }
    }
}
