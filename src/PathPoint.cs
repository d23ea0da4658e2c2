/*
 * One racing-line point with a speed cap and an action radius, drawn as a red wire sphere while
 * gizmos are enabled.
 */
using UnityEngine;

public class PathPoint : MonoBehaviour {

    public float m_maxspeed = 50;
    public float m_actionRadius = 10;
    public bool m_canBeSqueezed = true;
    public bool m_bdraw_gizmos = true;

    public void OnDrawGizmos()
    {
        if (!m_bdraw_gizmos)
        {
            return;
        }

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, m_actionRadius);
    }
}
