/*
 * Record of one perceived situation: its kind, distance, side, front or back, and the other car,
 * with every field set to undefined by the constructor.
 */
using UnityEngine;


public class IAEvent
{
    public e_eventType m_event;
    public float m_distance;
    public e_direction m_direction;
    public e_position m_position;
    public Transform m_object; // PlayerTransform
    
    public IAEvent()
    {
        m_event = e_eventType.eEventType_Undefined;
        m_distance = 0;
        m_direction = e_direction.e_directionUndefined;
        m_position = e_position.e_positionUndefined;
        m_object = null;
    }
}

public enum e_eventType
{
    eEventType_Undefined,
    eNearCar
}

public enum e_direction
{
    e_directionUndefined,
    eLeft,
    eCenter,
    eRight
}

public enum e_position
{
    e_positionUndefined,
    eFront,
    eback
}
