/*
 * Holds one serializable skid-mark segment: its centre, normal, tangent, left and right edge
 * points, intensity and an index, all starting at zero.
 */
using UnityEngine;
using System;

[System.Serializable]
public class markSection   {
	public Vector3 pos ;
	public Vector3 normal ;
	public Vector4 tangent ;
	public Vector3 posl ;
	public Vector3 posr ;
	public float	intensity;
	public int lastIndex;

	public markSection ()
	{
		pos = Vector3.zero ;
		normal = Vector3.zero;
		tangent  = Vector4.zero ;
		posl = Vector3.zero ;
		posr = Vector3.zero ;
	}
}
