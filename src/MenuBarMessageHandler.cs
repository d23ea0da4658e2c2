/*
 * Toggles the exit menu when the menu bar is clicked. A click on the exit menu resets the
 * GameMaster and loads MenuGame.
 */
using UnityEngine;

public class MenuBarMessageHandler : MonoBehaviour
{
    bool m_bShowBar = false;

    void Start()
    {
        // Applies the initial hidden state to the exit menu.
        transform.Find("GUIExitMenu").SendMessage("SetVisible", m_bShowBar);
    }

    void GUIButtonMouseClick(GameObject obj_in)
    {
        Debug.Log("GUIButtonMouseClick(from=" + obj_in.name);
        // menu Bar
        if (obj_in.name == "GUIMENUBAR")
        {
            m_bShowBar = !m_bShowBar;
            transform.Find("GUIExitMenu").SendMessage("SetVisible", m_bShowBar);
        }
        // EXIT MENU
        if (obj_in.name == "GUIExitMenu")
        {
            // reset GameMaster
            GameMaster gm = transform.Find("/Game").GetComponent<GameMaster>();
            gm.ResetAll();

            Application.LoadLevel("MenuGame");
        }
    }
}
