/*
 * Draws a draggable main-menu window whose buttons load a level, toggle the multiplayer connection
 * panel or toggle the input debug panel. On Start it makes sure a /Game object exists, creating it
 * from the prefab if needed, and then hides that object's ConnectGUI. The window's buttons later
 * reach the same /Game object, so Start must run before any button is used.
 */
using UnityEngine;

public class MainMenuPanel : MonoBehaviour
{
	public GUISkin m_skin;
	public bool m_BShow;
	public Transform m_prefabGame;
	
	private Rect m_windowrect;
	private Rect m_dragrect;
	private bool m_multiOnOff;
	
	
	
	// Use this for initialization
	void Start ()
	{
		m_windowrect = new Rect(10,0,100,100);
		m_dragrect = new Rect(0,0,1000,1000);
		m_multiOnOff = false;
		// The first scene must be the MainMenu
		// So the gameobject /Game is created if it doesn't exist
		if( !GameObject.Find("/Game"))
		{
			Object game = Instantiate(m_prefabGame, Vector3.zero, Quaternion.identity);
			game.name = "Game";
		}

		
		GameObject.Find("/Game").GetComponent("ConnectGUI").SendMessage("Show", false);
	}
	
	void OnGUI()
	{
		if( !m_BShow )
		{
			return;
		}
		
		if( m_skin )
		{
        	GUI.skin = m_skin;
		}
		
		m_windowrect = GUILayout.Window(1, m_windowrect, WindowCB, "Main Menu");
	}
	
	/*
 	* Window Callback
 	*/
	private void WindowCB(int id)
	{
		GUILayout.Label("Levels :");
		GUILayout.BeginVertical();
		if(GUILayout.Button("SandBoxDev"))
		{
			Application.LoadLevel("SandBoxDev");
		}
		
		if(GUILayout.Button("Track01"))
		{
			Application.LoadLevel("Track01");
		}
		
		// Multiplayer
		if(GUILayout.Button("Multiplayer"))
		{
			// m_multiOnOff tracks the ConnectGUI visibility this panel last requested. It starts
			// false to match the Show(false) sent in Start, so the first click shows the panel and
			// the second hides it.
			m_multiOnOff = !m_multiOnOff;
			GameObject.Find("/Game").GetComponent("ConnectGUI").SendMessage("Show", m_multiOnOff);
		}

		// InputManager
		if(GUILayout.Button("InputManager"))
		{
			InputManager im = GameObject.Find("/Game").GetComponent<InputManager>();
			if( im )
			{
				im.m_bshowDebugPanel = !im.m_bshowDebugPanel;
			}
		}		
		
		
		
		
		GUILayout.EndVertical();
		
		GUI.DragWindow(m_dragrect);
	}
	
	
}
