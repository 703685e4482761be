using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The scoring rules, through ResultManager on the board of a real game scene.
public class ScoreTests
{
    readonly ModelMgr model;

    public ScoreTests()
    {
        Engine.Current = Session.Game().Host.Players["A"];
        model = Object.FindObjectOfType<ModelMgr>();
    }

    ChessGrid Grid(int face, int x, int y) => model.faces[face].grids[new Vector2Int(x, y)];

    IEnumerable<ChessGrid> Block(int face, int x0, int y0, int x1, int y1) =>
        model.faces[face].grids.Values.Where(g => g.coord.x >= x0 && g.coord.x <= x1 && g.coord.y >= y0 && g.coord.y <= y1);

    // The grids next to a set of grids, across the cube's edges too.
    IEnumerable<ChessGrid> Around(IEnumerable<ChessGrid> grids) =>
        grids.SelectMany(model.GetNeighbors).Distinct().Except(grids);

    (float black, float white) Score(IEnumerable<ChessGrid> black, IEnumerable<ChessGrid> white)
    {
        foreach (var grid in model.faces.SelectMany(f => f.grids.Values)) grid.State = GridState.Null;
        foreach (var grid in black) grid.State = GridState.Black;
        foreach (var grid in white) grid.State = GridState.White;
        ResultManager.CalculateResult(model, out _, out _, out float blackScore, out float whiteScore);
        return (blackScore, whiteScore);
    }

    [Fact]
    public void EnclosedRegionCountsForItsColourUnderHalfTheCube()
    {
        var ring = Around(Block(0, 2, 2, 3, 3)).ToList();
        Assert.Equal((12f, 0f), Score(ring, new ChessGrid[0]));
        Assert.Equal((0f, 12f), Score(new ChessGrid[0], ring));
        // A belt round faces 0 to 3 at y 2 parts 84 points below it from 108 above it.
        var belt = Enumerable.Range(0, 4).SelectMany(f => Block(f, 0, 2, 5, 2)).ToList();
        Assert.Equal((24f + 84f, 0f), Score(belt, new ChessGrid[0]));
    }

    [Fact]
    public void StoneWithoutTwoEyesInTheOtherAreaCountsAgainstItsOwner()
    {
        var ring = Around(Block(0, 2, 2, 3, 3));
        Assert.Equal((12f, 0f), Score(ring, new[] { Grid(0, 2, 2) }));
    }

    [Fact]
    public void LivingStonesInTheOtherAreaComeOffThatColoursScore()
    {
        // Thirteen stones with two real eyes, at (1, 2) and (3, 2), inside sixteen of the other colour.
        var area = Block(0, 0, 1, 4, 3).ToList();
        var group = area.Except(new[] { Grid(0, 1, 2), Grid(0, 3, 2) }).ToList();
        var ring = Around(area).ToList();
        Assert.Equal((15f, 16f + 15f - 13f), Score(group, ring));
        Assert.Equal((16f + 15f - 13f, 15f), Score(ring, group));
    }
}
