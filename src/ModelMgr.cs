/*
 * Builds and owns the board: each Face is a quad given by four vertex transforms, divided into
 * segment × segment grids, each with a Piece instance that holds its state. Neighbour lookups
 * cross from one face to the next by matching shared vertex transforms: GetFaceWithEdge finds the
 * face on the other side of an edge and GetEdgeGrid picks the grid along that edge. Grid states
 * reach other clients through SetGridStateRPC and SetManyGridStateRPC, and GetGridPos maps a hit
 * point to the nearest grid.
 */
using Photon.Pun;
using AYellowpaper.SerializedCollections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModelMgr : MonoBehaviourPun
{
    /// <summary>
    /// Filled in the inspector; grids are rebuilt in Start, and a face's index in this array is the
    /// parentFace stored in its grids and sent in RPCs.
    /// </summary>
    public Face[] faces;

    public Material mat;

    public Material lineMat;

    public GameObject textPrefab;

    public GameObject chessPrefab;

    /// <summary>
    /// Cells per edge; the neighbour lookups and GetEdgeGrid assume every face uses this same
    /// value.
    /// </summary>
    public int segment = 6;

    //为每个面生成格子: x 沿 verts 0→1, y 沿 verts 0→3
    void Start()
    {
        // Cell centres sit half a step inside the edges: with segment 6 and an edge 6 units long,
        // a step is 1 unit, grid (0,0) lies 0.5 along each axis from verts[0] and grid (5,5) lies
        // 5.5 along each. Every grid starts empty.
        for (int f = 0; f < faces.Length; f++)
        {
            Vector3 origin = faces[f].verts[0].localPosition;
            Vector3 stepX = (faces[f].verts[1].localPosition - origin) / segment;
            Vector3 stepY = (faces[f].verts[3].localPosition - origin) / segment;
            faces[f].grids = new SerializedDictionary<Vector2Int, ChessGrid>();
            for (int x = 0; x < segment; x++)
            {
                for (int y = 0; y < segment; y++)
                {
                    // Parented to this object, so pieces turn with the board when GameManager
                    // rotates it.
                    Piece piece = Instantiate(chessPrefab, transform).GetComponent<Piece>();
                    Vector3 localPos = origin + stepX * (x + 0.5f) + stepY * (y + 0.5f);
                    ChessGrid grid = new ChessGrid(localPos, new Vector2Int(x, y), piece, f);
                    grid.State = GridState.Null;
                    faces[f].grids.Add(grid.coord, grid);
                }
            }
        }
    }

    void Update()
    {

    }

    //根据面上的坐标 获取 相邻点坐标 
    public List<ChessGrid> GetNeighbors(Vector3 hitPos)
    {
        var cg = GetGridPos(hitPos);
        return GetNeighbors(cg.parentFace, cg.coord);
    }
    public List<ChessGrid> GetNeighbors(ChessGrid g)
    {
        return GetNeighbors(g.parentFace, g.coord);
    }
    //根据哪个面上的哪个坐标 获取 相邻点坐标 
    public List<ChessGrid> GetNeighbors(int face, Vector2Int coord)
    {
        // Returns four grids in the order left, right, down, up. Inside the face the neighbour
        // comes from the dictionary; at an edge the face sharing that edge is found and
        // GetEdgeGrid takes the grid the same number of cells from the same shared vertex. For
        // example the left edge runs verts[0] to verts[3], so from (0,2) the neighbour is the
        // third grid along that edge on the other face.
        List<ChessGrid> res = new List<ChessGrid>();
        Face startFace = faces[face];
        //左
        if (coord.x > 0)
        {
            Vector2Int temp = coord;
            --temp.x;
            res.Add(startFace.grids[temp]);
        }
        else
        {
            //找到相邻的面
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[0], startFace.verts[3], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.y));
        }
        //右
        if (coord.x < segment - 1)
        {
            Vector2Int temp = coord;
            ++temp.x;
            res.Add(startFace.grids[temp]);
        }
        else
        {
            // The right edge runs verts[1] to verts[2], the same direction as y, so coord.y is the
            // distance along it.
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[1], startFace.verts[2], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.y));
        }
        //下
        if (coord.y > 0)
        {
            Vector2Int temp = coord;
            --temp.y;
            res.Add(startFace.grids[temp]);
        }
        else
        {
            //找到其他面
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[0], startFace.verts[1], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.x));
        }
        //上 
        if (coord.y < segment - 1)
        {
            Vector2Int temp = coord;
            ++temp.y;
            res.Add(startFace.grids[temp]);
        }
        else
        {
            // The top edge runs verts[3] to verts[2], the direction of x.
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[3], startFace.verts[2], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.x));
        }
        return res;
    }
    //根据面上的坐标 获取 斜向相邻点坐标 
    public List<ChessGrid> GetBiasNeighbours(int face, Vector2Int coord)
    {
        // Returns up to four diagonal grids, in order lower left, lower right, upper left, upper
        // right. Across an edge the diagonal sits one cell further along that edge on the next
        // face, so the count is the coordinate plus or minus 1: from (0,3) the lower-left
        // neighbour is grid 2 along verts[0]→verts[3] on the face to the left.
        List<ChessGrid> res = new List<ChessGrid>();
        Face startFace = faces[face];
        //左下 
        if (coord.x > 0 && coord.y > 0)
        {
            Vector2Int temp = coord;
            --temp.x;
            --temp.y;
            res.Add(startFace.grids[temp]);
        }
        else if (coord.x == 0 && coord.y > 0)
        {
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[0], startFace.verts[3], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.y - 1));
        }
        else if (coord.x > 0 && coord.y == 0)
        {
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[0], startFace.verts[1], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.x - 1));
        }
        //如果为顶点处
        else if (coord.x == 0 && coord.y == 0)
        {
            // At a face corner the diagonal lies across the vertex itself. It is added only when
            // exactly four faces share that vertex; otherwise it is left out and the list is
            // shorter.
            Transform commonPoint = startFace.verts[0];
            if (faces.Where(v => v.verts.Contains(commonPoint)).ToArray().Length == 4)
            {
                // Steps to the face across the left edge, where q and r index verts[0] and
                // verts[3]. With four vertices r + 2 is q's neighbour on its other side (q 0 and r
                // 1 give 3), so q→opposite is that face's other edge through the shared corner,
                // and the face across it holds the grid at count 0, right at the corner.
                Face otherFace = GetFaceWithEdge(startFace, startFace.verts[0], startFace.verts[3], out int q, out int r);
                int opPointId = otherFace.GetOppositeVertID(r);
                //下-这才是原先与左下对应的面
                Face under = GetFaceWithEdge(otherFace, otherFace.verts[q], otherFace.verts[opPointId], out int a, out int b);
                res.Add(under.GetEdgeGrid(a, b, 0));
            }
        }
        //右下
        if (coord.x < segment - 1 && coord.y > 0)
        {
            Vector2Int temp = coord;
            ++temp.x;
            --temp.y;
            res.Add(startFace.grids[temp]);
        }
        else if (coord.x == segment - 1 && coord.y > 0)
        {
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[1], startFace.verts[2], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.y - 1));
        }
        else if (coord.x < segment - 1 && coord.y == 0)
        {
            // Along the bottom edge the lower-right diagonal lies one cell further along the edge
            // on the face below, hence coord.x + 1.
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[0], startFace.verts[1], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.x + 1));
        }
        else if (coord.x == segment - 1 && coord.y == 0)
        {
            // Same corner handling as the lower-left case, starting from verts[1] and the right
            // edge.
            Transform commonPoint = startFace.verts[1];
            if (faces.Where(v => v.verts.Contains(commonPoint)).ToArray().Length == 4)
            {
                Face otherFace = GetFaceWithEdge(startFace, startFace.verts[1], startFace.verts[2], out int q, out int r);
                int opPointId = otherFace.GetOppositeVertID(r);
                //下
                Face under = GetFaceWithEdge(otherFace, otherFace.verts[q], otherFace.verts[opPointId], out int a, out int b);
                res.Add(under.GetEdgeGrid(a, b, 0));
            }
        }
        //左上
        if (coord.x > 0 && coord.y < segment - 1)
        {
            Vector2Int temp = coord;
            --temp.x;
            ++temp.y;
            res.Add(startFace.grids[temp]);
        }
        else if (coord.x == 0 && coord.y < segment - 1)
        {
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[0], startFace.verts[3], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.y + 1));
        }
        else if (coord.x > 0 && coord.y == segment - 1)
        {
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[3], startFace.verts[2], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.x - 1));
        }
        else if (coord.x == 0 && coord.y == segment - 1)
        {
            Transform commonPoint = startFace.verts[3];
            if (faces.Where(v => v.verts.Contains(commonPoint)).ToArray().Length == 4)
            {
                Face otherFace = GetFaceWithEdge(startFace, startFace.verts[3], startFace.verts[0], out int q, out int r);
                int opPointId = otherFace.GetOppositeVertID(r);
                Face under = GetFaceWithEdge(otherFace, otherFace.verts[q], otherFace.verts[opPointId], out int a, out int b);
                res.Add(under.GetEdgeGrid(a, b, 0));
            }
        }
        //右上
        if (coord.x < segment - 1 && coord.y < segment - 1)
        {
            Vector2Int temp = coord;
            ++temp.x;
            ++temp.y;
            res.Add(startFace.grids[temp]);
        }
        else if (coord.x == segment - 1 && coord.y < segment - 1)
        {
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[1], startFace.verts[2], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.y + 1));
        }
        else if (coord.x < segment - 1 && coord.y == segment - 1)
        {
            Face otherFace = GetFaceWithEdge(startFace, startFace.verts[3], startFace.verts[2], out int a, out int b);
            res.Add(otherFace.GetEdgeGrid(a, b, coord.x + 1));
        }
        else if (coord.x == segment - 1 && coord.y == segment - 1)
        {
            // Each corner case passes the corner vertex first, here verts[2]→verts[1], so q always
            // indexes the shared corner on the intermediate face.
            Transform commonPoint = startFace.verts[2];
            if (faces.Where(v => v.verts.Contains(commonPoint)).ToArray().Length == 4)
            {
                Face otherFace = GetFaceWithEdge(startFace, startFace.verts[2], startFace.verts[1], out int q, out int r);
                int opPointId = otherFace.GetOppositeVertID(r);
                Face under = GetFaceWithEdge(otherFace, otherFace.verts[q], otherFace.verts[opPointId], out int a, out int b);
                res.Add(under.GetEdgeGrid(a, b, 0));
            }
        }
        return res;
    }
    public List<ChessGrid> GetBiasNeighbours(ChessGrid chessGrid)
    {
        return GetBiasNeighbours(chessGrid.parentFace, chessGrid.coord);
    }
    //获取指定点给定面的，另一个相邻面 
    // Searches for the face other than `excluded` that lists p1 immediately followed by p2,
    // and reports where the pair sits in its vertex array. Neighbouring faces normally run a
    // shared edge in opposite directions, so this forward match finds the other face.
    Face GetFaceWithEdge(Face excluded, Transform p1, Transform p2, out int vertp1, out int vertp2)
    {
        // Both out values are 0 when no face is found and null is returned after logging.
        vertp1 = vertp2 = 0;
        foreach (var face in faces)
        {
            if (excluded != face)
            {
                for (int i = 0; i < face.verts.Length; i++)
                {
                    // The modulo wraps the last vertex to the first: with four vertices, i = 3
                    // pairs verts[3] with verts[0].
                    if (((face.verts[i] == p1) && (face.verts[(i + 1) % face.verts.Length] == p2)))
                    {
                        vertp1 = i;
                        vertp2 = (i + 1) % face.verts.Length;
                        return face;
                    }
                }
            }
        }
        // Second pass matching p2 immediately before p1, walking each face's vertices backwards,
        // with k = 0 pairing verts[0] with the last vertex; it does not skip excluded. vertp1 and
        // vertp2 still index p1 and p2, so callers read the edge in the p1→p2 direction either
        // way.
        for (int i = 0; i < faces.Length; i++)
        {
            Face face = faces[i];
            for (int k = face.verts.Length - 1; k >= 0; k--)
            {
                if (((face.verts[k] == p1) && (face.verts[(k - 1 + face.verts.Length) % face.verts.Length] == p2)))
                {
                    vertp1 = k;
                    vertp2 = (k - 1 + face.verts.Length) % face.verts.Length;
                    return face;
                }
            }
        }
        Debug.Log("Not Found");
        return null;
    }
    /// <summary>
    /// Sends one state as an int; with toAll false the calling client's own board is left
    /// unchanged.
    /// </summary>
    public void SetGridStateByPoint(int face, Vector2Int coord, GridState s, bool toAll = true)
    {
        photonView.RPC("SetGridStateRPC", toAll ? RpcTarget.All : RpcTarget.Others, face, coord.x, coord.y, (int)s);
    }
    /// <summary>
    /// Vector2Int coordinates and enum states are flattened into parallel int arrays for the RPC;
    /// entry i of every array describes one grid.
    /// </summary>
    public void SetManyGridState(int[] faces, Vector2Int[] coords, GridState[] states, bool toAll = true)
    {
        int[] xs = coords.Select(v => v.x).ToArray();
        int[] ys = coords.Select(v => v.y).ToArray();
        int[] state = states.Select(v => (int)v).ToArray();
        photonView.RPC(nameof(SetManyGridStateRPC), toAll ? RpcTarget.All : RpcTarget.Others, faces, xs, ys, state);
    }
    [PunRPC]
    void SetManyGridStateRPC(int[] faces, int[] xs, int[] ys, int[] states)
    {
        if (faces == null || xs == null || ys == null || states == null) return;
        // Uses the shortest array's length, so with lengths 3, 3, 2 and 3 only the first two
        // entries are applied.
        int count = Mathf.Min(Mathf.Min(faces.Length, xs.Length), Mathf.Min(ys.Length, states.Length));
        for (int i = 0; i < count; i++)
        {
            ApplyGridState(faces[i], xs[i], ys[i], states[i]);
        }
    }
    [PunRPC]
    void SetGridStateRPC(int face, int x, int y, int s)
    {
        ApplyGridState(face, x, y, s);
    }
    /// <summary>
    /// Ignores, without logging, a face index out of range, a missing face or grids table, or a
    /// coordinate not on that face.
    /// </summary>
    private void ApplyGridState(int face, int x, int y, int s)
    {
        if (faces == null || face < 0 || face >= faces.Length || faces[face] == null || faces[face].grids == null) return;
        if (faces[face].grids.TryGetValue(new Vector2Int(x, y), out var grid) && grid != null)
        {
            grid.State = (GridState)s;
        }
    }
    //根据一个3d坐标 可以获取 最近的Cell格子坐标 
    public ChessGrid GetGridPos(Vector3 hitPos)
    {
        // Linear scan of every grid's current world position, so it works at any board rotation;
        // on equal distances the first grid found is kept, and with no grids the result is null.
        float minDis = float.MaxValue;
        ChessGrid nearestGrid = null;
        for (int i = 0; i < faces.Length; i++)
        {
            foreach (var item in faces[i].grids)
            {
                float dis = Vector3.Distance(item.Value.WorldPos, hitPos);
                if (dis < minDis)
                {
                    minDis = dis;
                    nearestGrid = item.Value;
                }
            }
        }
        return nearestGrid;
    }
    //两直线交点计算 
    public static bool LineLineIntersection(out Vector3 intersection, Vector3 p1, Vector3 v1, Vector3 p2, Vector3 v2)
    {
        // Parallel directions give a zero cross product and false. Otherwise delta·(v1×v2) is near
        // zero only when both lines share a plane, within an absolute ±0.01; then t places the
        // crossing on the first line. Example: p1 (0,0,0), v1 (1,0,0), p2 (2,1,0), v2 (0,1,0) give
        // v1×v2 (0,0,1), delta×v2 (0,0,2), t 2 and intersection (2,0,0).
        intersection = Vector3.zero;
        Vector3 delta = p2 - p1;
        Vector3 translateV1Normal = Vector3.Cross(v1, v2);
        if (translateV1Normal.sqrMagnitude == 0) return false;
        Vector3 translateV2Normal = Vector3.Cross(delta, v2);
        float dis = Vector3.Dot(delta, translateV1Normal);
        if (dis < 0.01f && dis > -0.01f)
        {
            float t = Vector3.Dot(translateV2Normal, translateV1Normal) / translateV1Normal.sqrMagnitude;
            intersection = p1 + v1 * t;
        }
        else return false;
        return true;
    }
}
/// <summary>
/// One cell of a face, identified by parentFace and coord. The stone state is not stored here:
/// State reads and writes the attached Piece, and WorldPos follows the Piece's transform, so it
/// moves as the board rotates.
/// </summary>
[System.Serializable]
public class ChessGrid
{
    public int parentFace;
    public Vector2Int coord;
    public Vector3 localPos;
    public Vector3 WorldPos => chessPiece.transform.position;
    public Piece chessPiece;
    public GridState State
    {
        get => chessPiece.state;
        set => chessPiece.Set(value);
    }

    /// <summary>
    /// Places the Piece at localPos relative to its parent, which for pieces made in ModelMgr.Start
    /// is the ModelMgr object.
    /// </summary>
    public ChessGrid(Vector3 localPos, Vector2Int coord, Piece p, int parentFace)
    {
        this.coord = coord;
        this.parentFace = parentFace;
        this.localPos = localPos;
        chessPiece = p;
        chessPiece.transform.localPosition = this.localPos;
    }
}
/// <summary>
/// A quad face whose vertices go in order around it; its grids use verts[0]→verts[1] as x and
/// verts[0]→verts[3] as y.
/// </summary>
[System.Serializable]
public class Face
{
    public Vector3 worldUp;
    public Transform[] verts;
    public Transform face;
    public SerializedDictionary<Vector2Int,ChessGrid> grids;
    /// <summary>
    /// Returns the grid count cells from fromVert along the edge fromVert→toVert. Each of the eight
    /// ordered pairs of adjacent corners has its own formula; with segment 6, 1→0 and count 2 give
    /// (3,0), 2→1 and count 0 give (5,5). Any other pair logs and returns null. segment is read
    /// from the ModelMgr found in the scene on each call.
    /// </summary>
    public ChessGrid GetEdgeGrid(int fromVert,int toVert,int count)
    {
        var segment = UnityEngine.Object.FindObjectOfType<ModelMgr>().segment;
        if (fromVert == 0)
        {
            if (toVert == 1)
            {
                return grids[new Vector2Int(count, 0)];
            }
            if (toVert == 3)
            {
                return grids[new Vector2Int(0, count)];
            }
        }
        if (fromVert == 1)
        {
            if (toVert == 2)
            {
                return grids[new Vector2Int(segment - 1, count)];
            }
            if(toVert == 0)
            {
                return grids[new Vector2Int(segment - count - 1, 0)];
            }
        }
            
        if (fromVert == 2)
        {
            if (toVert == 1)
            {
                return grids[new Vector2Int(segment - 1, segment - 1 - count)];
            }
            if (toVert == 3)
            {
                return grids[new Vector2Int(segment - 1 - count, segment - 1)];
            }
        }
            
        if (fromVert == 3)
        {
            if (toVert == 2)
            {
                return grids[new Vector2Int(count, segment - 1)];
            }

            if (toVert == 0)
            {
                return grids[new Vector2Int(0, segment - 1 - count)];
            }
        }
        Debug.Log("Error");
        return null;
    }
    /// <summary>
    /// The index two places further round the face, wrapping: with four vertices 1 gives 3 and 3
    /// gives 1.
    /// </summary>
    public int GetOppositeVertID(int vert)
    {
        vert += 2;
        return vert % verts.Length;
    }
}
