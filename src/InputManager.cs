/*
 * Keeps the named input actions of the game. Each action reads an engine axis when one is named,
 * else its key as 0 or 1. The debug panel lists every action with its current value.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputManager : MonoBehaviour
{
    public class Action
    {
        public string m_name;
        public string m_axis;
        public KeyCode m_KeyCode = KeyCode.None;

        public float GetAnalogValue()
        {
            if (!string.IsNullOrEmpty(m_axis))
                return Input.GetAxis(m_axis);
            return Input.GetKey(m_KeyCode) ? 1.0f : 0.0f;
        }
    }

    public bool m_bshowDebugPanel = false;
    private List<Action> m_actions = new List<Action>();

    // An action already held under that name and axis is given back, so the list keeps one of each.
    public Action AddAction(string name_in, string axis_in)
    {
        Action action = m_actions.Find(a => a.m_name == name_in && a.m_axis == axis_in);
        if (action != null)
            return action;
        action = new Action();
        action.m_name = name_in;
        action.m_axis = axis_in;
        m_actions.Add(action);
        return action;
    }

    void OnGUI()
    {
        if (!m_bshowDebugPanel)
            return;
        GUILayout.BeginVertical();
        foreach (Action action in m_actions)
            GUILayout.Label(action.m_name + " : " + action.GetAnalogValue());
        GUILayout.EndVertical();
    }
}
