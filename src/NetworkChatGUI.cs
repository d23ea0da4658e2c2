/*
 * Shows an on-screen chat overlay and sends chat lines to the other peers over legacy networking
 * RPCs. Typed text is sent when Enter is detected in OnGUI, using the nickname held by the
 * GameMaster on /Game. Incoming SendChatMessage calls append to m_chat and force the overlay
 * visible. SetVisible and OnGUI share the m_bJustShowed flag, which moves keyboard focus to the
 * text field once after the overlay appears.
 */
using UnityEngine;
using System.Collections;

public class NetworkChatGUI : MonoBehaviour
{
	//Variables
	public GUISkin 			m_skin;
	public bool	 			m_bShow;
    private 	bool	 	m_bJustShowed;
	
	private ArrayList m_chat;
	private Vector2 m_scrollPosition;
	private string m_messageToSend;


	private Rect m_chat_windowrect;
	private Rect m_dragrect;
	
	private GUIStyle st2 = new GUIStyle();
	private GUIStyle st3 = new GUIStyle();
	private GUIStyle stred = new GUIStyle();
	private string txt = string.Empty;
	
	
	// Chat System variables
	public class ChatEntry
	{
		public string sender;
		public string text;
	}
	
	// External functions
	
	public void SetVisible(bool yesno_in)
	{
		m_bShow = yesno_in;
		if( yesno_in )
		{
			// Consumed by the next OnGUI, which calls FocusControl once and then clears the flag.
			m_bJustShowed = true;
		}
	}

	public bool IsVisible()
	{
		return m_bShow;
	}
	
	public void ChatMessage(string sender_in, string txt_in)
	{
		// RPCMode.Others runs SendChatMessage only on remote peers, so the local m_chat gets no
		// entry for this message.
		networkView.RPC("SendChatMessage", RPCMode.Others, sender_in, txt_in);
	}

	bool m_bgetfocus = false;
		
	// Use this for initialization
	void Start ()
	{
		// Puts this view's RPCs in network group 1, so Network.SetSendingEnabled and
		// SetReceivingEnabled can switch them separately from group 0 traffic.
		networkView.group = 1;
		m_chat = new ArrayList();
		m_scrollPosition = new Vector2();
		m_messageToSend = string.Empty;
		m_chat_windowrect = new Rect(Screen.width/2 - 200,Screen.height/2 + 130,600,200);
		m_dragrect = new Rect(Screen.width/2 - 300,Screen.height/2 ,1000,1000);
	}
	
	

	void Update ()
	{
		if( Input.GetKeyDown(KeyCode.Return) )
		{
			m_bgetfocus = true;
		}
	}	
	
	
	void OnGUI()
	{
		if( !m_bShow )
		{
			return;
		}
		
		
		// Style
		
		st2.normal.textColor = Color.grey;
		st3.normal.textColor = Color.black;
		stred.normal.textColor = Color.red;
		
        int iyPos = Screen.height - 120;
        int ixSize = 250;
		
		// Draws at most the 10 newest entries, walking backwards from the last one. The newest
		// sits at Screen.height-120 and each older entry is 12 px higher: with three entries they
		// land at h-120, h-132 and h-144.
		if( m_chat.Count > 0)
		{
			int ilast = 10;
			for( int i = m_chat.Count-1; i >= 0; i--)
			{
				ChatEntry c = (ChatEntry)m_chat[i];
				txt = "[" + c.sender + "] " + c.text;
				GUI.Label (new Rect (Screen.width - ixSize-30, iyPos, ixSize+30, 20), txt, st2 );
				// Drawing the black copy 1 px right and down from the grey one gives the text a
				// drop shadow.
				GUI.Label (new Rect (Screen.width - ixSize-30+1, iyPos+1, ixSize+30, 20), txt, st3 );
				iyPos -= 12;
				
				ilast--;
				if( ilast == 0)
					break;
			}
		}
		
		GUI.Label (new Rect (Screen.width - ixSize-30, Screen.height - 98, ixSize, 20), "Chat:", st3);
		GUI.Label (new Rect (Screen.width - ixSize-30-1, Screen.height - 98-1, ixSize, 20), "Chat:", st3);
		
		GUI.SetNextControlName ("text");
		// The third argument caps the input at 30 characters.
		m_messageToSend = GUI.TextField (new Rect (Screen.width - ixSize, Screen.height - 100, ixSize, 18), m_messageToSend, 30);

		
		// The check reads the current IMGUI event, so it only fires during the KeyDown pass of
		// OnGUI, and empty input is never sent.
		bool bpressedEnter = EnterPressed();
		if( bpressedEnter && m_messageToSend.Length > 0)
		{
			GameMaster gm = transform.Find("/Game").GetComponent<GameMaster>();
			networkView.RPC ("SendChatMessage", RPCMode.All, gm.m_MyName, m_messageToSend);
			m_messageToSend = string.Empty;
		}
		
				
		// if just showed : give focus to the text field
		if( m_bJustShowed )
		{
			m_bJustShowed = false;
			GUI.FocusControl("text");
		}
	}
	
	private bool EnterPressed()
	{
		// This looks strange, but this is because when enter is pressed while the focus is in the TextField, the Character value doesn't come thru
		if( Event.current.type == EventType.KeyDown && Event.current.character == '\n')
		{
			return true;
		}
		
		return false;
	}
	
	void OnPlayerConnected( NetworkPlayer player )
	{
	}

    void OnPlayerDisconnected( NetworkPlayer player )
	{
	}

	void OnDisconnectedFromServer( NetworkDisconnection info )
	{
		// Losing the server connection always returns this peer to the MenuGame scene.
		Application.LoadLevel ("MenuGame");
	}
	
	/*
	 * Window Callback
	 */
	void ChatWindowCB( int id )
	{
		GUILayout.Label ("Chat History");
		GUILayout.BeginVertical();					
		
				
		// The scroll view with the chat inside
		m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition, GUILayout.Width(600), GUILayout.Height(180));
	
		for(int i = 0; i < m_chat.Count; i++)
		{
			ChatEntry entry = (ChatEntry) m_chat[i];
			GUILayout.Label("[" + entry.sender + "] ");
			GUILayout.Label(entry.text);
		}
		
		GUILayout.EndScrollView();
		
		
		bool bpressedEnter = EnterPressed();
		
		
		if( bpressedEnter && m_messageToSend.Length > 0)
		{
			networkView.RPC ("SendChatMessage", RPCMode.Others, "sender", m_messageToSend);
			m_messageToSend = string.Empty;
 			m_scrollPosition.y = 1E+10f;
		}
			
		// Text field for entering the chat messages
		GUI.SetNextControlName ("text");
		m_messageToSend = GUILayout.TextField( m_messageToSend );

		// if enter pressed : give focus to the text field
		if( bpressedEnter )
		{
			GUI.FocusControl("text");
		}


		GUILayout.EndVertical();
	}
	
	// This is an RPC message, which needs the above tag. This needs to be sent by a game object with a network view
	[RPC]
	void SendChatMessage( string sender_name_in, string text_in )
	{
	    // Runs on receivers, the sender of a typed line too. It appends the line, sets the scroll
	    // position far past the end so the history would show its bottom, and calls
	    // SetVisible(true), which also requests focus on the input field.
	    ChatEntry entry = new ChatEntry();
		entry.sender = sender_name_in;
		entry.text = text_in;
		m_chat.Add(entry);
 		m_scrollPosition.y = 1E+10f;
		//show the chat friends !
		SetVisible(true);
	}
}
