/*
 * Waits 600 seconds after the object starts, then quits the application.
 */
using System.Collections;
using UnityEngine;

public class WaterMark : MonoBehaviour {
    IEnumerator Start() {
        yield return new WaitForSeconds(60 * 10);
        Application.Quit();
    }
}
