using Photon.Pun;
using AYellowpaper.SerializedCollections;
using UnityEngine;

[System.Serializable]
public class ChessGrid
{
    public int parentFace;
    public Vector2Int coord;
    public Vector3 localPos;
    /// <summary>
    /// The world position comes from the piece's transform, so it follows the cube as it rotates.
    /// </summary>
    public Vector3 WorldPos => chessPiece.transform.position;
    public Piece chessPiece;
    public GridState State
    {
        get => chessPiece.state;
        // Writing State goes through Piece.Set, so the piece's visual updates along with the
        // state.
        set => chessPiece.Set(value);
    }

    public ChessGrid(Vector3 localPos, Vector2Int coord, Piece p, int parentFace)
    {
        this.coord = coord;
        this.parentFace = parentFace;
        this.localPos = localPos;
        chessPiece = p;
        chessPiece.transform.localPosition = this.localPos;
    }
}
[System.Serializable]
public class Face
{
    public Vector3 worldUp;
    public Transform[] verts;
    public Transform face;
    public SerializedDictionary<Vector2Int,ChessGrid> grids;
    /// <summary>
    /// Returns the count-th grid along the edge from fromVert to toVert. Coordinates run from 0 to
    /// segment-1, and each direction walks the same edge in the opposite order. With segment 9 and
    /// count 2, going from 1 to 0 gives (6,0). Pairs that are not adjacent log an error and return
    /// null.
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
    public int GetOppositeVertID(int vert)
    {
        // Adding two wraps around the vertex count. With four verts, vertex 3 maps to 1.
        vert += 2;
        return vert % verts.Length;
    }
}
