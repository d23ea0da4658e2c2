using UnityEngine;

public class capsulecontrol : MonoBehaviour {
	
	// Use this for initialization
	
	public Vector3 f = new Vector3(0.5f, 1.0f, 0.3f);
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKey(KeyCode.Space))
		{
       gameObject.rigidbody.AddForce(f*30*Time.deltaTime, ForceMode.Impulse);
		}
	}
}
