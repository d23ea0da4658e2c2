/*
 * Shows a "Game Options" window where the network host picks a track and starts the race, while
 * clients only see the current choice. The track index lives in the shared GameMaster, and the
 * host mirrors each change to clients through the SelectTrack RPC. The host's "Go!" button sends
 * LaunchGame, which marks the start mode as an online race and loads the scene named by the
 * selected track.
 */
using UnityEngine;

public class NetworkGameControl : MonoBehaviour
{
    private GameMaster 					m_GM;						// Ref to the GameMaster
	
	private Vector2 m_scrollPosition;

	private Rect m_gamecontrol_windowrect;
	private Rect m_dragrect;

	
	void Start ()
	{

		if( transform.Find("/Game") == null)
		{
			Application.LoadLevel( "MainMenu" );
			return;
		}
		m_GM = GameObject.Find("/Game").GetComponent<GameMaster>();
		m_scrollPosition = new Vector2();

		m_gamecontrol_windowrect = new Rect(200,0,100,100);
		m_dragrect = new Rect(0,0,1000,1000);
		
		// Pushes the host's current track to every other peer as soon as this component starts, so
		// clients begin in sync.
		if( Network.isServer )
		{
			networkView.RPC ("SelectTrack", RPCMode.Others, m_GM.m_current_track);
		}
	}
	
	void Update ()
	{
		
	}
	
	
	void OnGUI()
	{
		m_gamecontrol_windowrect = GUILayout.Window(3, m_gamecontrol_windowrect, GameControlCB, "Game Options");
	}
	
	void OnPlayerConnected( NetworkPlayer player )
	{
	}

    void OnPlayerDisconnected( NetworkPlayer player )
	{
	}

	void OnDisconnectedFromServer( NetworkDisconnection info )
	{
		Application.LoadLevel ("MainMenu");
	}
	
	
	/*
	 * Window Callback
	 */
	void GameControlCB( int id )
	{
		GUILayout.Label("Track Selection:");
		GUILayout.BeginVertical();
		
		int previous_slect = m_GM.m_current_track;
		
		if( Network.isServer )
		{
			// The grid lays the track names out in two columns. An RPC is sent only on the frame
			// the index actually changes, not on every repaint.
			m_GM.m_current_track = GUILayout.SelectionGrid(m_GM.m_current_track, m_GM.m_tracknames, 2);
			if( m_GM.m_current_track != previous_slect)
			{
				networkView.RPC ("SelectTrack", RPCMode.Others, m_GM.m_current_track);
			}
		}
		else
		{
			GUILayout.Label("Track:" + m_GM.m_tracknames[m_GM.m_current_track]);
		}
	
		
		if( Network.isServer)
		{
			if( GUILayout.Button("Go!"))
			{
				// RPCMode.All means LaunchGame runs on the remote peers and on the host itself.
				networkView.RPC ("LaunchGame", RPCMode.All);
			}
		}
		
		
		m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition, GUILayout.Width(280), GUILayout.Height(200));
		
		GUILayout.EndScrollView();
		
		GUILayout.EndVertical();
		
		GUI.DragWindow( m_dragrect );
	}
	
	[RPC]
	void SelectTrack(int selected_track_in)
	{
		// Ignores indices outside m_tracknames, so a bad value from the network cannot leave
		// m_current_track out of range.
		if( m_GM.m_tracknames == null || selected_track_in < 0 || selected_track_in >= m_GM.m_tracknames.Length )
		{
			return;
		}
		m_GM.m_current_track = selected_track_in;
	}
	
	
	[RPC]
	void LaunchGame()
	{
		string trackname = m_GM.m_tracknames[m_GM.m_current_track];
		Debug.Log ( "[RPC]LaunchGame() =>" + trackname );
		GameMaster gm = GameObject.Find ("/Game").GetComponent<GameMaster>();
		gm.m_startlevel_mode = GameMaster.StartLevelMode.e_OnlineRace;
        Application.LoadLevel(trackname);
	}
	
	
}
