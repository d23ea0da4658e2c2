/*
 * Receives the old player car's gameplay events on /Game: keeps the latest speed and rpm, and
 * times each drift, logging its length when it ends.
 */
using UnityEngine;

public class GameplayEvents : MonoBehaviour
{
    public float m_speed;
    public float m_rpm;
    public float m_max_rpm;
    public float m_drift_start_time;
    public float m_last_drift_length;

    public void SetSpeed(float speed_in)
    { m_speed = speed_in; }

    public void SetRPM(float rpm_in, float max_in)
    {
        m_rpm = rpm_in;
        m_max_rpm = max_in;
    }

    public void OnDriftStart()
    { m_drift_start_time = Time.time; }

    public void OnDriftEnd()
    {
        m_last_drift_length = Time.time - m_drift_start_time;
        Debug.Log("Drift ended after " + m_last_drift_length + " s");
    }
}
