/*
 * Scores a finished game on a board of faces whose grids are linked through ModelMgr.GetNeighbors.
 * One pass over the grids of every face flood-fills each colour's enclosed regions with
 * IsSurroundedBy and collects living groups with IsAlive, which counts eyes with IsRealEye. Later
 * passes compare these sets to find which stones count as dead. A final pass adds stones, regions
 * and deductions into each colour's score. GetQi is a separate recursive liberty count whose
 * visited and liberty sets come from its caller.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum GameResult { Draw }

/// <summary>
/// Holds one colour's enclosed regions, one flood-filled set per region.
/// </summary>
public class ChessArea {

    public bool isBlack;
    public List<HashSet<ChessGrid>> allAreas;

    /// <summary>
    /// A linear scan over the regions: a grid is in the area if any region holds it.
    /// </summary>
    public bool Contains(ChessGrid g) {
        foreach (var area in allAreas) {
            if (area.Contains(g)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The summed region sizes are what this colour gains from territory in CalculateResult.
    /// </summary>
    public int Count() {
        var count = 0;
        foreach (var area in allAreas) {
            count += area.Count;
        }
        return count;
    }
    public ChessArea(bool black) {
        isBlack = black;
        allAreas = new List<HashSet<ChessGrid>>();
    }
}

public static class ResultManager {

    /// <summary>
    /// Scores are whole counts held in floats, and both areas are built afresh on each call.
    /// </summary>
    public static GameResult CalculateResult(ModelMgr mgr, out ChessArea blackArea, out ChessArea whiteArea, out float blackScore, out float whiteScore) {

        GameResult result = GameResult.Draw;

        blackArea = new ChessArea(true);
        whiteArea = new ChessArea(false);

        // These sets hold every stone of each group IsAlive accepts, so the other stones of an
        // accepted group are skipped later in the pass.
        var whiteAliveGrid = new HashSet<ChessGrid>();
        var blackAliveGrid = new HashSet<ChessGrid>();
        foreach (Face mgrFace in mgr.faces) {
            foreach (ChessGrid mgrGrid in mgrFace.grids.Values) {

                // A grid that is not black and not yet in a black region seeds a flood over
                // non-black grids, and an enclosed result becomes a new region.
                if (blackArea.Contains(mgrGrid) == false) {
                    if (mgrGrid.State != GridState.Black) {
                        if (IsSurroundedBy(mgr, mgrGrid, true, out var blackConnected)) {
                            // The seed is added here because IsSurroundedBy only puts a grid in
                            // its set when a neighbour reaches it. For example, an empty point
                            // with four black neighbours yields an empty set, and adding the seed
                            // gives a region of one.
                            blackConnected.Add(mgrGrid);
                            blackArea.allAreas.Add(blackConnected);
                        }
                    }
                }

                if (whiteArea.Contains(mgrGrid) == false) {
                    if (mgrGrid.State != GridState.White) {
                        if (IsSurroundedBy(mgr, mgrGrid, false, out var whiteConnected)) {
                            whiteConnected.Add(mgrGrid);
                            whiteArea.allAreas.Add(whiteConnected);
                        }
                    }
                }

                // A group IsAlive rejects is not recorded, so each of its stones calls IsAlive
                // again and gets the same answer.
                if (blackAliveGrid.Contains(mgrGrid) == false) {
                    if (mgrGrid.State == GridState.Black) {
                        // The set is filled with groups that IsAlive accepts, that is groups with
                        // at least two real eyes.
                        if (IsAlive(mgr, mgrGrid, out var connectedBlack)) {
                            foreach (var chessGrid in connectedBlack) {
                                blackAliveGrid.Add(chessGrid);
                            }
                        }
                    }
                }

                if (whiteAliveGrid.Contains(mgrGrid) == false) {
                    if (mgrGrid.State == GridState.White) {
                        if (IsAlive(mgr, mgrGrid, out var connectedWhite)) {
                            foreach (var grid in connectedWhite) {
                                whiteAliveGrid.Add(grid);
                            }
                        }
                    }
                }
            }
        }

        // Living stones inside the other colour's area come off that colour's score: white's off
        // black's here, black's off white's in the next loop.
        var allBlackDie = new HashSet<ChessGrid>();
        foreach (var chessGrid in whiteAliveGrid) {
            if (blackArea.Contains(chessGrid)) {
                allBlackDie.Add(chessGrid);
            }
        }

        var allWhiteDie = new HashSet<ChessGrid>();
        foreach (var chessGrid in blackAliveGrid) {
            if (whiteArea.Contains(chessGrid)) {
                allWhiteDie.Add(chessGrid);
            }
        }

        // Stones outside any living group that lie in the other colour's region count as dead and
        // cost their own colour one point each.
        var allWhiteAreaDie = new HashSet<ChessGrid>();
        var allBlackAreaDie = new HashSet<ChessGrid>();

        foreach (Face mgrFace in mgr.faces) {
            foreach (ChessGrid mgrGrid in mgrFace.grids.Values) {
                if (mgrGrid.State == GridState.White) {
                    if (whiteAliveGrid.Contains(mgrGrid) == false) {
                        if (blackArea.Contains(mgrGrid)) {
                            allWhiteAreaDie.Add(mgrGrid);
                        }
                    }
                }

                if (mgrGrid.State == GridState.Black) {
                    if (blackAliveGrid.Contains(mgrGrid) == false) {
                        if (whiteArea.Contains(mgrGrid)) {
                            allBlackAreaDie.Add(mgrGrid);
                        }
                    }
                }
            }
        }

        blackScore = 0;
        whiteScore = 0;

        // Every black or white stone on the board first scores one point for its colour.
        foreach (Face mgrFace in mgr.faces) {
            foreach (ChessGrid mgrGrid in mgrFace.grids.Values) {
                if (mgrGrid.State == GridState.Black) {
                    blackScore += 1;
                }

                if (mgrGrid.State == GridState.White) {
                    whiteScore += 1;
                }
            }
        }

        // Example: black has 12 stones, 3 of them dead inside white's regions, and black regions
        // totalling 9 grids with no living white stones. That gives 12 − 3 + 9 − 0 = 18. Dead
        // white stones inside black regions count in those 9 grids, so black gains them as area
        // while white loses them at the next block.
        blackScore -= allBlackAreaDie.Count;
        blackScore += blackArea.Count();
        blackScore -= allBlackDie.Count;

        whiteScore -= allWhiteAreaDie.Count;
        whiteScore += whiteArea.Count();
        whiteScore -= allWhiteDie.Count;

        return result;
    }

    /// <summary>
    /// This is a depth-first flood over grids not of the given colour, starting from the start
    /// grid's neighbours. The region counts as enclosed only if the flood ends below the cap.
    /// </summary>
    public static bool IsSurroundedBy(ModelMgr modelMgr, ChessGrid chessGrid, bool black, out HashSet<ChessGrid> connected) {

        // Cap is half the cube, segment squared times 6 over 2; reaching it means the region is not
        // enclosed. With segment 5 the cap is 75.
        var maxArea = modelMgr.segment * modelMgr.segment * 6 / 2;
        
        var stack = new Stack<ChessGrid>();
        var connectedGrid = new HashSet<ChessGrid>();
        
        stack.Push(chessGrid);

        // The flood stops at the cap even with grids left on the stack, so an open region costs at
        // most the cap in grids.
        while (stack.Count > 0 && connectedGrid.Count < maxArea) {
            var pop = stack.Pop();
            var neighbors = modelMgr.GetNeighbors(pop);
            foreach (var neighbor in neighbors) {
                // && binds tighter than ||, so this passes neighbours that are empty or of the
                // opposite colour.
                if (black && neighbor.State != GridState.Black || !black && neighbor.State != GridState.White) {
                    if (connectedGrid.Contains(neighbor) == false) {
                        connectedGrid.Add(neighbor);
                        stack.Push(neighbor);
                    }
                }
            }
        }

        // A flood that ended with exactly the cap size also fails here, not only one cut short.
        if (connectedGrid.Count >= maxArea) {
            connected = null;
            return false;
        }

        connected = connectedGrid;
        return true;

    }

    /// <summary>
    /// The group is flood-filled from the start stone, its empty neighbours are gathered, and two
    /// or more real eyes among them make it alive. The start stone enters the set only when a
    /// same-coloured neighbour leads back to it. A lone stone therefore collects nothing, has no
    /// liberties and is never alive.
    /// </summary>
    public static bool IsAlive(ModelMgr modelMgr, ChessGrid chessGrid, out List<ChessGrid> connectedAliveChess) {
        var black = chessGrid.State == GridState.Black;
        var connected = new HashSet<ChessGrid>();
        var stack = new Stack<ChessGrid>();

        stack.Push(chessGrid);

        while (stack.Count > 0) {
            var pop = stack.Pop();
            var neighbors = modelMgr.GetNeighbors(pop);
            foreach (var neighbor in neighbors) {
                if (neighbor.State == chessGrid.State) {
                    if (connected.Contains(neighbor) == false) {
                        connected.Add(neighbor);
                        stack.Push(neighbor);
                    }
                }
            }
        }

        // A set, so a liberty shared by several stones of the group is tested once.
        var emptyGrid = new HashSet<ChessGrid>();

        foreach (var grid in connected) {
            var neighbors = modelMgr.GetNeighbors(grid);
            foreach (var neighbor in neighbors) {
                if (neighbor.State == GridState.Null) {
                    emptyGrid.Add(neighbor);
                }
            }
        }

        var realEyeAmount = 0;
        foreach (var grid in emptyGrid) {
            if (IsRealEye(modelMgr, grid, black)) {
                realEyeAmount++;
            }
        }

        // Example: two single-point eyes, each fully walled in by the group, give 2 and the group
        // lives. One such eye gives 1, and the out list is null.
        if (realEyeAmount < 2) {
            connectedAliveChess = null;
            return false;
        }

        connectedAliveChess = connected.ToList();
        return true;

    }

    /// <summary>
    /// The point must have the colour on every orthogonal side and on every diagonal. The point's
    /// own state is not checked, and IsAlive passes only empty points.
    /// </summary>
    public static bool IsRealEye(ModelMgr modelMgr, ChessGrid chessGrid, bool black) {

        var neighbors = modelMgr.GetNeighbors(chessGrid);
        foreach (var neighbor in neighbors) {
            if (black && neighbor.State != GridState.Black || !black && neighbor.State != GridState.White) {
                return false;
            }
        }
        
        var biasNeighbours = modelMgr.GetBiasNeighbours(chessGrid);
        var sameColorCount = 0;
        foreach (var grid in biasNeighbours) {
            if (grid.State == GridState.Black && black || grid.State == GridState.White && !black) {
                sameColorCount++;
            }
        }

        // With four diagonals all four must match, so three out of four fails. With no diagonals,
        // 0 > −1 holds, and only the orthogonal test decides.
        if (sameColorCount > biasNeighbours.Count - 1) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Recursion walks the same-coloured group. excluded marks stones already visited and emptyGrid
    /// gathers their liberties, so both sets accumulate across the whole walk and should start
    /// empty for each group.
    /// </summary>
    public static void GetQi(ModelMgr modelMgr, ChessGrid startGrid, HashSet<ChessGrid> excluded, HashSet<ChessGrid> emptyGrid, out int count) {
        var startColor = startGrid.State;
        // Reaching a visited stone returns the liberty count gathered so far without more work.
        if (excluded.Contains(startGrid)) {
            count = emptyGrid.Count;
            return;
        }
        excluded.Add(startGrid);

        var neighbours = modelMgr.GetNeighbors(startGrid);
        foreach (var chessGrid in neighbours) {
            if (chessGrid.State == GridState.Null && emptyGrid.Contains(chessGrid) == false) {
                emptyGrid.Add(chessGrid);
                // The continue keeps a newly found liberty from also being tested as a stone of
                // the group.
                continue;
            }

            if (chessGrid.State == startColor && excluded.Contains(chessGrid) == false) {
                // The count from the recursive call is overwritten below, because the shared set
                // already holds every liberty it found.
                GetQi(modelMgr, chessGrid, excluded, emptyGrid, out count);
            }
        }

        count = emptyGrid.Count;

    }

}
