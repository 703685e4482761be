/*
 * Stores a grid point's state and shows child 0 for black, child 1 for white, neither when empty.
 */
using UnityEngine;

public enum GridState { Null, Black, White }

public class Piece : MonoBehaviour {

    public GridState state;

    public void Set(GridState state) {
        this.state = state;
        transform.GetChild(0).gameObject.SetActive(state == GridState.Black);
        transform.GetChild(1).gameObject.SetActive(state == GridState.White);
    }
}
