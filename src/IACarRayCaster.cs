/*
 * Keeps the latest forward raycast of one car. Update stores the origin, direction and length,
 * fills the caller's Ray, casts it, and holds the hit flag and hit data until the next call.
 */
using UnityEngine;

public class IACarRayCaster
{
    public RaycastHit m_rayCastHit;
    public bool m_cast;
    public Vector3 m_origin;
    public Vector3 m_direction;
    public float m_lenght;

    public IACarRayCaster()
    {
        m_rayCastHit = new RaycastHit();
        m_cast = false;
        m_origin = new Vector3();
        m_direction = new Vector3();
        m_lenght = 0.0f;
    }

    public void Update(Vector3 pos, Vector3 dir, float lenght, ref Ray ray)
    {
        m_origin = pos;
        m_direction = dir;
        m_lenght = lenght;
        ray.origin = m_origin;
        ray.direction = m_direction;
        m_cast = Physics.Raycast(ray, out m_rayCastHit, m_lenght);
    }

}
