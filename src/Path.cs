/*
 * Builds a racing line from child objects named 0, 1, 2 and so on, in order, and stops at the
 * first missing index or at a child without a PathPoint, so the numbering must be contiguous. Each
 * frame it draws lines between consecutive points and copies its gizmo toggle to every point.
 */
using UnityEngine;
using System.Collections.Generic;

// Path to follow and set maxspeed at point


public class Path : MonoBehaviour {

    public Material mat;
    
    public List<PathPoint> m_points;

    public bool m_bdraw_gizmos = true;

	// Use this for initialization
	void Start () {
        m_points = new List<PathPoint>();
        int index = 0;

        while (true)
        {
            Transform child = transform.Find(index.ToString());

            if (child == null) {
                break;
            }

            // The lookup by type name returns null when the component is absent, which ends the
            // scan.
            PathPoint point = child.gameObject.GetComponent("PathPoint") as PathPoint;
            if (point == null)
            {
                break;
            }
            Debug.Log("Path("+name+") :  found node "+child.name);
            m_points.Add(point);

            index += 1;
        }
    }
	
	// Update is called once per frame
	void Update () {

        for (int i = 0; i < m_points.Count - 1; ++i)
        {
            Debug.DrawLine(m_points[i].transform.position, m_points[i + 1].transform.position, Color.white);
        }

        for (int i = 0; i < m_points.Count; ++i)
        {
            m_points[i].m_bdraw_gizmos = m_bdraw_gizmos;
        }

    }
}
