/*
 * Unity component whose Start and Update callbacks run no code.
 */
using UnityEngine;

public class PIDControler : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
