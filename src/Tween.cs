/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class Tween : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
