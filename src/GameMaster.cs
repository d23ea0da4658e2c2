/*
 * Runs a racing session. It keeps a fixed table of player slots, gives each slot to a local, AI or
 * networked driver, spawns cars from prefabs, checks checkpoints in order and records finish
 * order. It also draws the logs, the player list, the end-of-race countdown and the rankings with
 * the immediate-mode GUI. Online, the host decides: it claims slots for new connections, sends
 * slot contents and the session state by RPC, and moves everyone from level-loaded to starting
 * grid once every occupied slot reports loaded. Clients only mirror this through their RPC
 * handlers. Awake must run before Start, because Start fills the lists that Awake creates.
 */
using UnityEngine;
using System.Collections.Generic;


public class GameMaster : MonoBehaviour {

	/// <summary>
	/// Session-wide state. Online it changes through SendGameMasterState on the host and the
	/// UpdateGameMasterState RPC on clients. Update turns car syncing on whenever it is racing,
	/// level-loaded or starting grid.
	/// </summary>
	public GameState m_gamemaster_state;

	/// <summary>
	/// Returned by GetNetworkPlayer when no guid matches. It is never assigned here, so it keeps
	/// the default NetworkPlayer value.
	/// </summary>
	public static NetworkPlayer null_netplayer;
	//GameObject factory for vehicles (x3)
	public Transform[] m_prefabs_factory;
	
	// Players array: 8+ 1AI + returned car ?? whe player return the game while loading the level
	public List<Player> m_players;

	// GUI stuffs
	public Font m_guifont;
	public GUISkin m_skin;
	/// <summary>
	/// st draws the countdown and ranking text, st2 the grey log and player-name lines, stblack
	/// their one-pixel shadows, and stred the host/client label.
	/// </summary>
	private	GUIStyle	st;
	private	GUIStyle	st2;
	private	GUIStyle	stblack;
	private	GUIStyle	stred;
	/// <summary>
	/// Uses the screen size read when the component is constructed. A later resolution change does
	/// not update it.
	/// </summary>
	private	Rect	m_gui_rect = new Rect( 0 , 0 , Screen.width , Screen.height );
	private	Rect	m_window;
	
	/// <summary>
	/// Number of slots that Start creates, also passed to IAManagement.Init. Once all slots are
	/// taken, FindFreePlayer returns -1 and new connections get no slot.
	/// </summary>
	private int m_max_players = 8;
	
	public Texture2D[]	m_track_vignettes;
	/// <summary>
	/// Indexed by m_current_track when a late joiner is sent to spectate, so m_current_track must
	/// stay inside this array.
	/// </summary>
	public string[] m_tracknames = { "Track01" , "Track02" , "Track03", "Track04" };
	/// <summary>
	/// Names are compared with m_prefabs_factory[i].name in SpawnPlayer. A name with no matching
	/// prefab spawns no new car.
	/// </summary>
	private string[] m_carslist =  { "iriscar-cs" , "iriscar2-cs" , "iriscar-blue-cs" };
	
	public int	m_current_track = 0; // override in single player mode
	/// <summary>
	/// Awake replaces this with the stored nickname. Random.Range with ints excludes the upper
	/// bound, so the suffix is 0 to 199.
	/// </summary>
	public string m_MyName = "Player_" + Random.Range( 0 , 200 );
	/// <summary>
	/// Set only by SetUserSignedIn. It is appended to the local player's line in the rankings.
	/// </summary>
	public string m_KongName = "";
	/// <summary>
	/// Makes the host award points only once per race. Start, ResetAll and InitializeStartingGrid
	/// clear it again.
	/// </summary>
	public bool m_bpoint_sent = false;
	
	/// <summary>
	/// True between SetOnline(true, …) and SetOnline(false, …) or ResetAll. It selects the online
	/// branches in Update, OnGUI and FindFreePlayer.
	/// </summary>
	public bool	m_bonline = false;

	/// <summary>
	/// Players in finish order, filled by OnRaceCompleteForPlayer. Index 0 is the winner, and
	/// GetRankPoints gives points by this position.
	/// </summary>
	public List<Player> m_rankings;
	/// <summary>
	/// Kept across frames so the end-race list keeps its scroll offset while the window is redrawn.
	/// </summary>
	private Vector2 m_PanelscrollPosition = Vector2.zero;
	
	//Outputs text logs
	public class TextLogs {
		/// <summary>
		/// Shown before the text as "sender-text" in the log lines.
		/// </summary>
		public string sender;
		public string text;
	}
	/// <summary>
	/// Oldest entry first. AddLog caps the list at 20, and OnGUI also drops the oldest entry after
	/// a quiet period.
	/// </summary>
	public List<TextLogs> m_logs_entries;
	/// <summary>
	/// Time.time of the last AddLog. OnGUI compares it with the clock to decide when to drop old
	/// lines.
	/// </summary>
	public float m_time_last_log = 0.0f;
	
	/// <summary>
	/// Time.time when the first player finished, or 0 when no race is finishing. OnGUI treats any
	/// non-zero value as the start of the countdown.
	/// </summary>
	public float m_racetime_complete = 0.0f;
	/// <summary>
	/// Looked up lazily in Update on the first frame it is null.
	/// </summary>
	private IAManagement m_IA_Manager = null;
	

	//Ma Gestion du Online..:
	public enum StartLevelMode
	{
		e_SandBox  = -1,
		e_OfflineRace = 0,
		e_OnlineRace = 1
	}
	
	/// <summary>
	/// Only LaunchSpectaror changes this, setting it to e_OnlineRace before loading the track.
	/// </summary>
	public StartLevelMode m_startlevel_mode = StartLevelMode.e_SandBox;
	
	/// <summary>
	/// The lists must exist here, before Start fills m_players. PlayerPrefs.GetString returns ""
	/// for a missing key, and Start then picks a random name.
	/// </summary>
	void Awake()
	{
		//gui style
		st = new GUIStyle();
		st2 = new GUIStyle();
		stblack = new GUIStyle();
		stred = new GUIStyle();
		
		m_players = new List<Player>();
		m_logs_entries = new List<TextLogs>();
		
		m_MyName = PlayerPrefs.GetString("nickname");
		m_rankings = new List<Player>();
	}
	
	//This function is called once the client is signed in
	

	public void SetUserSignedIn(string username)
	{
		// The signed-in name replaces both names and is written to PlayerPrefs, so the next Awake
		// reads it back as the nickname.
		AddLog("[infos]","SignedTo Kongregate:"+username);
		m_MyName = username;
		m_KongName = username;

		PlayerPrefs.SetString("nickname",m_MyName);
	}
	
	/// <summary>
	/// Runs after Awake. It creates exactly m_max_players slots, numbered 0 to m_max_players-1, and
	/// sets the session state to not set.
	/// </summary>
	void Start () {

		if( m_MyName == "" )
		{
			m_MyName = "Player_" + Random.Range( 0 , 200 );
		}
		// Group 1 is used for the session RPCs. Spawned cars are put in group 0, which SetOnline
		// and Update switch on and off separately.
		networkView.group = 1;	// we use group=1 to send only to "Players (and spectators..)

		//Initialize the Player Objects Array
		for(int i=0;i<m_max_players;i++)
		{
			Player player = new Player(i);
			// Placeholder name until a connection, spawn or RPC assigns a real one.
			player.m_name = "PLAYER" + i;
			m_players.Add( player ) ;
		}
		
		m_IA_Manager = null;
		m_bpoint_sent = false;
		//Reset rankings
		m_rankings.Clear();
		
		m_gamemaster_state = GameState.e_NotSet;
		Network.logLevel = NetworkLogLevel.Off;
	}

	/// <summary>
	/// -1 means no checkpoint passed yet, so OnRaceTrigger only accepts checkpoint 0 next. A 0
	/// finish time means the player has not finished.
	/// </summary>
	public void	ResetPlayerIndexes()
	{
		for(int i=0;i<m_players.Count;i++)
		{
			m_players[i].m_current_racetrigger = -1;
			m_players[i].m_time_race_complete = 0.0f;
		}
	}
	
	/// <summary>
	/// Frees every slot and, if online, leaves the session and removes the host entry from the
	/// master server.
	/// </summary>
	public void ResetAll()
	{
		for (int i = 0;i<m_players.Count;i++)
		{
			m_players[i].ResetPlayer();
		}
		m_gamemaster_state = GameState.e_NotSet;
		m_bpoint_sent = false;
		
		if( m_bonline )
		{
			Network.Disconnect();
			MasterServer.UnregisterHost();
			m_bonline = false;
		}
	}
	
	/// <summary>
	/// Appends a line and keeps only the newest 20. For example, the 21st entry pushes the count to
	/// 21 and entry 0 is removed.
	/// </summary>
	public void	AddLog( string sender_in , string text_in ) {
		
		GameMaster.TextLogs mytxtlog = new GameMaster.TextLogs();
		mytxtlog.sender = sender_in;
		mytxtlog.text = text_in;
		
		m_logs_entries.Add( mytxtlog );
		if( m_logs_entries.Count > 20 )
		{
			m_logs_entries.RemoveAt( 0 );
		}
		// OnGUI starts fading and dropping lines five seconds after this time.
		m_time_last_log = Time.time;
	}

	/// <summary>
	/// Talks to a NetworkChatGUI on the same object. If there is none, the call does nothing and
	/// IsChatVisible returns false.
	/// </summary>
	public void SetChatVisible( bool yesno_in )
	{
		NetworkChatGUI chat = transform.GetComponent<NetworkChatGUI>();
		if( chat )
		{
			chat.SetVisible( yesno_in );
		}
	}
	
	public bool IsChatVisible(  )
	{
		NetworkChatGUI chat = transform.GetComponent<NetworkChatGUI>();
		if( chat )
		{
			return chat.IsVisible();
		}
		return false;
	}
	
	public void ChatMessage( string msg_in )
	{
		NetworkChatGUI chat = transform.GetComponent<NetworkChatGUI>();
		if( chat )
		{
			// Sends m_MyName, not the slot's name, so chat works even for a spectator whose slot
			// name differs.
			chat.ChatMessage( m_MyName , msg_in );	// in Spectate mode player name is different than the PLAYERS array...
		}
	}

	void	DumpPlayers()
	{
		Debug.Log("--DumpPlayers----------------------------------------------");
		for(int i=0;i<m_players.Count;i++)
		{
			string mystr = "["+i+"] -"+m_players[i].m_name+"  type="+ (m_players[i].m_type).ToString()+" gamestate="+(m_players[i].m_gamestate).ToString();
			Debug.Log( mystr );
		}
		Debug.Log("-----------------------------------------------------------");
	}
	
	/// <summary>
	/// Claims the first free slot, marks it as type_in in the menu state, and returns its index, or
	/// -1 when all slots are taken. The guid is stored only online, otherwise it is cleared.
	/// </summary>
	public int	FindFreePlayer( NetworkPlayer player_in  , PlayerType type_in ) {

		for(int i=0;i<m_players.Count;i++)
		{
			if( m_players[ i ].IsFree() )
			{
				m_players[ i ].m_type = type_in;
				m_players[ i ].m_gamestate = GameState.e_Menu;
				if( m_bonline )
				{
					m_players[ i ].m_guid = player_in.guid;
				} else {
					m_players[ i ].m_guid = "";
				}
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Matches a slot by guid only, without checking whether it is free. GetPlayerIdx skips free
	/// slots.
	/// </summary>
	public int	FindPlayer( NetworkPlayer player_in  ) {
		for(int i=0;i<m_players.Count;i++)
		{
			if( m_players[ i ].m_guid == player_in.guid  )
			{
				return  i;
			}
		}
		return -1;
	}
	void OnPlayerConnected(NetworkPlayer player) {

		AddLog("[info]", player.externalIP.ToString()+":"+ player.externalPort.ToString() + "] Enters the game session");
		
		networkView.group = 1;	// we use group=1 to send only to "Players (and spectators..)
		
		int idx;
		// Host pick a free player and assign its systemID to it
		if( Network.isServer )
		{
			// Only the host gives out slots. A client reacts to this event only with the log line
			// and the dump.
			idx = FindFreePlayer( player , PlayerType.e_NetPlayer );
			if( idx != -1 )
			{
				//send other players states to the new player
				for(int i=0;i<m_players.Count;i++)
				{
					if( !m_players[i].IsFree() && i!=idx ) {
						// One RPC per occupied slot, tagged with the newcomer's guid. It is
						// buffered to every other peer, but AddPlayer applies it only on the peer
						// whose guid matches playerguid_to.
						networkView.RPC( "AddPlayer" , RPCMode.OthersBuffered , player.guid , i , (int)m_players[i].m_gamestate , m_players[i].m_name , m_players[i].m_guid );
					}
				}
				
				//set new player name...
				m_players[ idx ].m_name = player.guid.ToString();
				
				// Every peer gets this, but only the client whose guid matches sets up its slot as
				// local and takes the host's state and track. That client then replaces the guid
				// name set above through SendMyName.
				networkView.RPC( "WelcomePlayer" , RPCMode.AllBuffered , idx, player.guid , (int)m_gamemaster_state , m_current_track );

				// if he is entering when the race is on, call him a "Specatator"
				if( m_gamemaster_state == GameState.e_Racing || 
			    	m_gamemaster_state == GameState.e_LevelLoaded ||
			    	m_gamemaster_state == GameState.e_StartingGrid   )
				{
					// Someone joining mid-race gets no car. They are marked as spectating and told
					// to load the current track.
					m_players[ idx ].m_gamestate = GameState.e_Spectate;
					networkView.RPC( "LaunchSpectaror" , RPCMode.OthersBuffered , m_players[ idx ].m_guid , m_tracknames[ m_current_track ]  );
				}
			}
		}
		// Debug output of the whole slot table after each change.
		DumpPlayers();
	}
	
	void OnPlayerDisconnected(NetworkPlayer player) {

		// Runs on the host for the client that left. Only the host sends ByePlayer to the clients;
		// the slot is then freed locally.
		AddLog("[info]", player.externalIP.ToString()+":"+ player.externalPort.ToString() + "] Leaves the game session");
		int idx = FindPlayer(player);
		// Reset Player, from the server, we tell all clients
		if( idx != -1 )
		{
			if( Network.isServer) 
			{
				networkView.RPC( "ByePlayer" , RPCMode.All , player.guid );
			}
			m_players[ idx ].ResetPlayer();
		}
		DumpPlayers();
	}
	
	void OnDisconnectedFromServer(NetworkDisconnection info) {
		
		// On a client, losing the server drops back to offline with the state not set.
		AddLog("[ERROR]","NETWORK GAME DISCONNECTED");
		SetOnline( false , false );
	}
	
	
	public bool IsOnline()
	{
		return m_bonline;
	}
	
	/// <summary>
	/// false disconnects if online and resets the state. true marks the peer online, turns off car
	/// syncing in group 0 until Update turns it on again in race states, and on a host clears all
	/// slots before claiming one for itself.
	/// </summary>
	public void SetOnline( bool yesno_in, bool ishost_in )
	{
		// Disconnect
		if( yesno_in == false )
		{
			if( m_bonline == true )
			{
				m_bonline = false;
				if( Network.isClient || Network.isServer )
				{
					Network.Disconnect();
					MasterServer.UnregisterHost();
				}
			}
			m_bonline = false;
			m_gamemaster_state = GameState.e_NotSet;
		} else {
			m_bonline = true;
				
			// Group 0 carries the car NetworkViews set up in SpawnPlayer, so cars do not sync
			// while in the menu.
			Network.SetSendingEnabled(0,false);
			m_gamemaster_state = GameState.e_Menu;
			//debug init console lines
			if( ishost_in )
			{
				AddLog("[IMPORTANT]","Host session started, leaving the game will disconnect all the players");
				
				//Clear players...
				for(int i=0;i<m_players.Count;i++)
				{
					m_players[ i ].ResetPlayer();
				}
				
				// The First player connected to one host is always at index 0
				int index = FindFreePlayer( Network.player , PlayerType.e_LocalPlayer );
				// The index is used unchecked, so this needs FindFreePlayer to find a free slot
				// right after the reset above.
				m_players[index].m_name = m_MyName;
				m_players[index].m_type = PlayerType.e_LocalPlayer;
				m_players[index].m_gamestate = GameState.e_Menu;
			}
		}
	}


	//This is the reason of all the pain in this startup Framework:
	// One really dirty thing is that the Players Array can contains a null element.
	// This is because when the game start, we don't knon how many player will connect
	// So the Players Array contains a null element for each player not connected,
	// And as they are some RPc (like "remotePlayerChange") we must be carefull of Idx<>Null
	public Player SpawnPlayer( string playername_in ,  int index_in , string prefab_name_in, PlayerType playertype_in , NetworkViewID viewID_in)
	{
		// Reuses slot index_in rather than creating a Player. It instantiates the first prefab
		// whose name matches, binds the network view when one is given, renames the car
		// "PLAYER"+index for GetIndexForCar, clears checkpoint data, and starts the car controller
		// that matches the player type. It returns the slot, or null when index_in is -1.
		Player myplayer = null;
		if( index_in == -1)
		{
			Debug.Log("**ERROR** SpawnLocalPlayer()=> idx = -1 ("+prefab_name_in+")");
			return null;
		}
		
		myplayer =  m_players[ index_in ];
		for(int i=0;i<m_prefabs_factory.Length;i++)
		{
			//Create Car from prefab
			if( prefab_name_in == m_prefabs_factory[i].name ) {
				Debug.Log("SpawnLocalPlayer()=> Spawning Prefab :"+ m_prefabs_factory[i].name );
				
				// The car starts at the origin. Callers move it to a spawn point afterwards.
				Object car =  Object.Instantiate( m_prefabs_factory[ i ], Vector3.zero, Quaternion.identity );
				if( car )
				{
					m_players[ index_in ].m_car = (Transform)car;
					// Networked cars with assigned View
					//	RPCMode.All include Network.host... so that means even host 
					if( viewID_in != NetworkViewID.unassigned )
					{
						Transform carTransform = (Transform)car;
						// Every peer gets the same viewID through the SpawnThisPlayer RPC, so all
						// their copies of this car share one network identity.
						carTransform.GetComponent<NetworkView>().viewID = viewID_in;
						//We use group=0 for Game Players (The Racers)
						carTransform.networkView.group = 0;
					}
				}
				break;
			}
		}

		// set name
		m_players[ index_in ].m_name = playername_in;
		
		// This name is what GetIndexForCar searches for.
		m_players[ index_in ].m_car.name = "PLAYER"+index_in;
		m_players[ index_in ].m_current_racetrigger = -1;
		m_players[ index_in ].m_time_race_complete = 0.0f;

		//Retrieve Vehicle Script and start car controller
		VehicleScript car_script = m_players[ index_in ].m_car.GetComponent<VehicleScript>();
		// Exactly one of the three start calls below runs, chosen by playertype_in.
		if( playertype_in == PlayerType.e_AIPlayer )
		{
			//Initialize the car for AI
			car_script.StartAsIACar();
		}
		
		if( playertype_in == PlayerType.e_LocalPlayer )
		{
			//Initialize the car for Local Player driving
			car_script.StartAsKeyboardCar();
		}
		
		if( playertype_in == PlayerType.e_NetPlayer )
		{
			//Initialize the car for network driving
			car_script.StartAsNetworkCar();
		}
		
		//Rememeber the playertype
		m_players[ index_in ].m_type = playertype_in;
		//Mode Online:
		m_players[ index_in ].m_bnetworked = viewID_in != NetworkViewID.unassigned;

		return myplayer;
	}
	
	
	/// <summary>
	/// Finds a car by the "PLAYER"+index name that SpawnPlayer gives it, and returns the slot index
	/// or -1.
	/// </summary>
	public int GetIndexForCar( string name )
	{
		//Find back my transform
		for (int i = 0;i<m_players.Count;i++)
		{
			if( m_players[ i ] != null && m_players[ i ].m_car != null )
			{
				if( m_players[ i ].m_car.name == name )
				{
					return i;
				}
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Compares references with each slot's car. OnRaceTrigger uses it to map a collider back to
	/// its slot.
	/// </summary>
	public int GetIndexForTransform( Transform transform_in )
	{
		//Find back my transform
		for (int i = 0;i<m_players.Count;i++)
		{
			if( m_players[ i ] != null && m_players[ i ].m_car == transform_in )
			{
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Only the host sends this. On any other peer the call returns without doing anything.
	/// </summary>
	public void	SetGameState( GameState state_in )
	{
		// Only the Server can Broadcast this message...
		if( !Network.isServer )
			return;
		
		networkView.RPC("SetGameState",RPCMode.All, (int)state_in );
	}
	
	/// <summary>
	/// Checkpoints must be hit in order. For example, with current trigger 2, hitting 3 sets it to
	/// 3, while hitting 5 is only logged and current stays 2. The finish is handled only when this
	/// trigger is now the player's current one and the player has no finish time yet.
	/// </summary>
	public void	OnRaceTrigger( Transform collidertransform , RaceTrigger.RaceTriggerType type_in , int index_in )
	{
		Debug.Log("GameMaster::OnRaceTrigger("+collidertransform.name+", "+ type_in.ToString()+", "+index_in );
		int idx = GetIndexForTransform( collidertransform );
		if( idx != -1 )
		{
			Debug.Log("=> Player :"+m_players[ idx ].m_car.transform.name);
			// A collider that is not any player's car gives -1 and is ignored.
			if( m_players[ idx ].m_current_racetrigger == (index_in-1) )
			{
				Debug.Log("=> Player :"+m_players[ idx ].m_car.transform.name +"  CHECKPOINT VALID:"+ index_in);
				m_players[ idx ].m_current_racetrigger = index_in;
			} else 
			{
				Debug.Log("**ERROR** => Player :"+m_players[ idx ].m_car.transform.name +"  INVALID CHECKPOINT :"+ index_in);
			}
			
			//Should we handle the race complete trigger ?
			if( (m_players[ idx ].m_current_racetrigger == index_in) && 
			    (type_in == RaceTrigger.RaceTriggerType.e_RaceCompleteTrigger) &&
			    (m_players[ idx ].m_time_race_complete == 0.0f ) )
			{
				// The 0 finish-time check above keeps a second pass through the finish line from
				// ranking the player twice.
				OnRaceCompleteForPlayer( idx );
			}
		}
	}
	
	/// <summary>
	/// Stops the car through its VehicleScript and turns off its input. The first finisher also
	/// starts the shared countdown by setting m_racetime_complete. Each finisher is appended, so
	/// m_rankings stays in finish order.
	/// </summary>
	public void	OnRaceCompleteForPlayer( int player_idx_in )
	{
		Debug.Log("GameMaster::OnRaceCompleteForPlayer() =>" + m_players[ player_idx_in ].m_car.name );
		
		//1. Block the Player's controls
		VehicleScript vscript = m_players[ player_idx_in ].m_car.GetComponent<VehicleScript>();
		if( vscript )
		{
			vscript.SetInput( 0.0f , 0.0f , 1.0f );
			vscript.bforcebreak = true;
			vscript.binputs = false;
		}

		//Insert in Rankings		
		if( m_rankings.Count == 0 ) {
			// Only the first finisher sets the countdown start. Later finishers keep it unchanged.
			m_racetime_complete = Time.time;
		}
		m_players[ player_idx_in ].m_time_race_complete = Time.time;
		m_rankings.Add( m_players[ player_idx_in ] );
	}
		
	
	/// <summary>
	/// Spawns nb_ia_in+1 cars in slots 0 to nb_ia_in, and slot i uses spawn point i. For example,
	/// nb_ia_in=3 and player_pos_in=2 puts AI in slots 0, 1 and 3 and the local player in slot 2.
	/// The spawn path needs at least nb_ia_in+1 points and the table that many slots.
	/// </summary>
	public void	InitializeOfflineRace( int nb_ia_in , int player_pos_in  )
	{
		//Clean players
		for(int i=0;i<m_players.Count;i++)
		{
			m_players[ i ].ResetPlayer();
		}
			
		// Reset Rankings and race check.
		m_rankings.Clear();
		m_racetime_complete = 0.0f;
		
		//Find AI Spawn Points
		Path spawnsKarts = GameObject.Find("/IA/spawnpoints").GetComponent<Path>();
		// The +1 adds the local player's car to the AI count.
		for(int i=0;i<nb_ia_in+1;i++)
		{
			// Each car gets a random prefab. The int overload of Random.Range excludes the length,
			// so the index is always valid.
			int rndcarid = Random.Range( 0 , m_carslist.Length );

			Player instantiatedplayer = null;
			if( i == player_pos_in )
			{
				instantiatedplayer = SpawnPlayer( m_MyName , i, m_carslist[rndcarid] , PlayerType.e_LocalPlayer , NetworkViewID.unassigned ); 
			} else {
				instantiatedplayer = SpawnPlayer( "IA" , i, m_carslist[rndcarid] , PlayerType.e_AIPlayer , NetworkViewID.unassigned ); 
			}

			if( instantiatedplayer != null ) {
				instantiatedplayer.m_car.transform.position = spawnsKarts.m_points[i].transform.position;
				instantiatedplayer.m_car.transform.rotation = spawnsKarts.m_points[i].transform.rotation;
			}
		}
	}
	
	/// <summary>
	/// The slot whose guid is this peer's guid, or -1 if this peer has none.
	/// </summary>
	public int GetMyNeworkIndex()
	{
		return FindPlayer( Network.player );
	}
	
	/// <summary>
	/// The first occupied slot driven locally, or -1. Online this is the peer's own slot.
	/// </summary>
	public int GetLocalPlayerIndex()
	{
		for(int i=0;i<m_players.Count;i++)
		{
			if( !m_players[ i ].IsFree() && m_players[ i ].m_type == PlayerType.e_LocalPlayer )
			{
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Checks this peer first, then each open connection. If none matches it returns
	/// null_netplayer.
	/// </summary>
	public NetworkPlayer GetNetworkPlayer(string guid_in )
	{
		int i;
		if( Network.player.guid == guid_in )
		{
			return Network.player;
		}
		
		for( i = 0 ; i < Network.connections.Length ; i++ )
		{
			if( Network.connections[ i ].guid == guid_in )
			{
				return Network.connections[ i ];
			}
		}

		if( Network.player.guid == guid_in )
		{
			return Network.player;
		}
		
		return null_netplayer;
	}
	
	/// <summary>
	/// Like FindPlayer, but free slots never match, so a guid left in a freed slot is not found.
	/// </summary>
	public int GetPlayerIdx( string guid_in )
	{
		for(int i=0;i<m_players.Count;i++)
		{
			if( !m_players[ i ].IsFree() && m_players[i].m_guid == guid_in )
			{
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Allocates a view id owned by this peer and sends SpawnThisPlayer to all peers, buffered, so
	/// every peer, this one included, creates this car with the same id at this slot's spawn point.
	/// After that, checkpoint progress is cleared for all slots.
	/// </summary>
	public void	InitializeStartingGrid( int player_pos_in, string player_prefab_name_in  )
	{
		// Reset Rankings and race check.
		m_rankings.Clear();
		m_racetime_complete = 0.0f;
		m_bpoint_sent = false;
		
		Path spawnsKarts = GameObject.Find("/IA/spawnpoints").GetComponent<Path>();
		NetworkViewID viewID = Network.AllocateViewID();
		// The spawn position comes from this peer's own spawn point, so peers in different slots
		// do not overlap on the grid.
		networkView.RPC( "SpawnThisPlayer" , RPCMode.AllBuffered , viewID , m_MyName, player_pos_in, player_prefab_name_in , spawnsKarts.m_points[ player_pos_in ].transform.position , spawnsKarts.m_points[ player_pos_in ].transform.rotation );
		
		for(int i=0;i<m_players.Count;i++)
		{
			m_players[ i ].m_current_racetrigger = -1;
			m_players[ i ].m_time_race_complete = 0.0f;
		}
	}

	// Update is called once per frame OLD: GameMaster
	void Update () {

		// The IA manager is found by path on the first frame. After that the reference is cached.
		if( m_IA_Manager == null )
		{
			m_IA_Manager = GameObject.Find("/Game").GetComponent<IAManagement>();
			m_IA_Manager.Init( m_max_players );
		}

		//Server Logic...
		if( Network.isServer && m_bonline )
		{
			// Only an online host moves the session forward. Clients wait for the state RPCs.
			UpdateServerLogic();
		}
		
		if( m_gamemaster_state == GameState.e_Racing ||
		    m_gamemaster_state == GameState.e_LevelLoaded ||
		    m_gamemaster_state == GameState.e_StartingGrid )
		{
			// Turns car syncing back on once a race phase begins, undoing the switch-off made in
			// SetOnline.
			Network.SetSendingEnabled( 0 , true );
		}
		
		// Public Chat Toggle
		if( Input.GetKeyDown(KeyCode.F1) )
		{
			// F1 shows or hides the chat.
			SetChatVisible( !IsChatVisible() );
		}
	}
	
	/// <summary>
	/// Does nothing until the host owns a slot. In the level-loaded state, each occupied slot must
	/// report level-loaded. Once they all do, the host moves everyone to the starting grid. The
	/// state is then no longer level-loaded, so this fires once.
	/// </summary>
	void UpdateServerLogic()
	{
		int idx = GetMyNeworkIndex();
		if( idx == -1 )
		{
			return;
		}
		
		if( m_gamemaster_state == GameState.e_LevelLoaded )
		{
			bool allLoaded = true;
			
			//Check if ALL clients have loaded
			for(int i=0;i<m_players.Count;i++)
			{
				if( !m_players[ i ].IsFree() )
				{
					if( m_players[ i ].m_gamestate != GameState.e_LevelLoaded )
					{
						allLoaded = false;
					}
				}
			}
		
			if( allLoaded )
			{
				Debug.Log("UpdateServerLogic()=> All the players are loaded , launching next step: e_StartingGrid");
				SendGameMasterState( GameState.e_StartingGrid );
			}
			
		}
		
	}
	
	void OnUpdateClientState( int idx_in , GameState oldstate_in )
	{
	}
	
	/// <summary>
	/// Acts only on a real change of state. A change to the menu clears the finish data, deletes
	/// every occupied slot's car and loads "MenuGame". A change to the starting grid makes each
	/// peer that owns a slot report its state, spawn a random car on its own grid spot and hand
	/// that car to the camera.
	/// </summary>
	void OnUpdateGameMasterState( GameState oldstate_in )
	{
		if( oldstate_in != m_gamemaster_state ) {

			// This is the re-entering in the race from previous loadlevel authority
			if( m_gamemaster_state == GameState.e_Menu ) {
				// Clean up... we don't have to receive Physics messages anymore
				m_racetime_complete = 0.0f;
				m_rankings.Clear();
				for(int i=0;i<m_players.Count;i++)
				{
					if( !m_players[i].IsFree() ) {
						m_players[i].DeleteCar();
					}
				}
				// This is the same menu scene the offline path in OnGUI loads.
				Application.LoadLevel( "MenuGame" );
			}

			if( m_gamemaster_state == GameState.e_StartingGrid )
			{
				// A peer without a slot, such as one still joining, skips spawning.
				int networkidx = FindPlayer( Network.player );
				if( networkidx != -1 )
				{
					Debug.Log("InitializeStartingGrid()=> GetNeworkIndex() = "+networkidx);
					SendMyState( GameState.e_StartingGrid );
					int rndcarid = Random.Range( 0 , m_carslist.Length );
					InitializeStartingGrid( networkidx , m_carslist[rndcarid] );
					
					//Register my own car on the Camera
					Camera.main.GetComponent("FixedCam").SendMessage("AddCar" , m_players[ networkidx ].m_car );
					Camera.main.GetComponent("FixedCam").SendMessage("SelectNextCar" );
				}
			}
		}
	}
	
	/// <summary>
	/// Formats seconds as minutes:seconds:hundredths. For example, 75.25 gives minutes 1 and secs
	/// 15, and msecs 7525-6000-1500=25, so the result is "1:15:25". Seconds under 10 get a leading
	/// zero.
	/// </summary>
	private string	GetTimeString( float race_time_in )
	{
		string mystr;
		int minutes = (int)(race_time_in/60.0f);
		int secs =  (int)(race_time_in - (minutes*60));
		
		mystr = string.Empty+minutes+":";
		if( secs <= 9 ) {
			mystr+= "0"+secs;
		} else {
			mystr+= secs;
		}
		int msecs = (int)(race_time_in * 100.0);
		msecs -= ( minutes * 60*100 ) + ( secs * 100 );
		mystr+= ":" + msecs;
		
		return mystr;
	}
	
	/// <summary>
	/// 10 points for first, then one less per place. For example, third gives 8, and a player not
	/// in m_rankings gets 0.
	/// </summary>
	private int GetRankPoints( Player player_in )
	{
		int points = 10;
		for(int i=0;i<m_rankings.Count;i++)
		{
			if( player_in == m_rankings[ i ] )
			{
				return points;
			}
			points -= 1;
		}
		return 0;
	}
	
	/// <summary>
	/// Draws in this order: the online player list, the end-race countdown and window, the log
	/// lines, then the current rankings. While the end-race window is up, the log lines and
	/// rankings are skipped.
	/// </summary>
	private void	OnGUI()
	{
		int START_LOGLINES_X = 120;
		int START_LOGLINES_Y = 120;

		GUI.depth = 1;
		
		st.font = m_guifont;
		st2.normal.textColor = Color.grey;
		stblack.normal.textColor = Color.black;
		stred.normal.textColor = Color.red;
		
		//draw player name list in online racing 
		if( m_bonline )
		{
			string name;
			// The list starts 70 px from the top, at the right edge, with each name 12 px below
			// the last.
			int yline = START_LOGLINES_Y - 50;
			
			if( Network.isServer) {
				name = "[You are Host]";
			} else {
				name = "[You are Client]";
			}
			
			// Each label is drawn twice, one pixel apart, to give a shadow.
			GUI.Label( new Rect(Screen.width - START_LOGLINES_X, yline, START_LOGLINES_X , 20), name , stred );
			GUI.Label( new Rect((Screen.width - START_LOGLINES_X)+1, yline+1, 100, 20), name , stblack );
			yline += 12;
			
			for(int i = 0; i < m_players.Count; i++)
			{
				if( !m_players[i].IsFree() ) {
					GUI.Label( new Rect(Screen.width-START_LOGLINES_X, yline, START_LOGLINES_X , 20), m_players[ i ].m_name , st2 );
					GUI.Label( new Rect((Screen.width-START_LOGLINES_X)+1, yline+1, 100, 20), m_players[ i ].m_name , stblack );
					yline += 12;
				}
			}
		}
		
		// Set when the end-race window is shown, so the log lines and the rankings list are not
		// drawn over it.
		bool bblock = false;
		
		GUI.BeginGroup( m_gui_rect );

		// The countdown runs for 10 s after the first finish, the end-race phase lasts until 25 s,
		// and then everything resets.
		if( m_racetime_complete != 0.0f ) {
			// 10 s limit to finish
			if( (m_racetime_complete + 10.0f) > Time.time ) {
				// For example, finishing at t=100 and drawing at t=103.4 gives total_sec 3 and
				// left_sec 7.
				int total_sec = (int)(Time.time - m_racetime_complete);
				int left_sec = 10 - total_sec;
				st.normal.textColor = Color.red;
				GUI.Label( new Rect(Screen.width/2 - 20, 20, 600, 20), "[ "+left_sec+"s ]" , st );
				st.normal.textColor = Color.black;
				GUI.Label( new Rect(Screen.width/2 - 21, 19, 600, 20), "[ "+left_sec+"s ]" , st );
			} else {
				// Send the victories points...
				st.normal.textColor = Color.red;
				
				// Only the host update the Player's stats and send it to all clients...
				if( Network.isServer && !m_bpoint_sent )
				{
					// Only the host adds rank points to every slot, pushes the new totals to the
					// others through UpdatePlayerPoints and submits them through the external
					// stats call. m_bpoint_sent stops this from repeating on later frames.
					Debug.Log("Sending Points...");
					for(int i=0;i<m_players.Count;i++)
					{
						m_players[ i ].m_points += GetRankPoints( m_players[ i ] );
						networkView.RPC("UpdatePlayerPoints", RPCMode.Others , m_players[ i ].m_guid , m_players[ i ].m_points );
						Application.ExternalCall("kongregate.stats.submit","RankPoints",m_players[i].m_points);
					}
					m_bpoint_sent = true;
				}
				
				if( m_bonline ) {
					if( m_skin )
					{
						GUI.skin = m_skin;
					}
					bblock = true;
					// Online, the full standings window replaces the countdown between 10 and 25
					// s. OnGUIEndRace draws its contents.
					m_window = GUILayout.Window( 1133 , new Rect( 100, 50, Screen.width-200, Screen.height-100) , OnGUIEndRace , "Overall Rankings:    Next Round in 10s." );
					GUI.skin = null;
				}
			}
			// End the countdown, the player is disconnected or we wait here...
			if( (m_racetime_complete + 25.0f) < Time.time ) {
				//submit the rank stat
				int idx = GetMyNeworkIndex();
				// Each peer submits its own rank points from the finished race, if it has a slot.
				if( idx != -1 ) {
					Application.ExternalCall("kongregate.stats.submit","RankPoints", GetRankPoints( m_players[idx] ));
				}
				
				// Clearing the finish time and rankings ends the countdown on the next frame.
				m_racetime_complete = 0.0f;
				m_rankings.Clear();
				
				if( m_bonline ) {
					// The server determine when the game start !!
					if( Network.isServer )
					{
						// Online, the host's change to the menu reaches the clients through
						// UpdateGameMasterState. Every peer then loads the menu scene from
						// OnUpdateGameMasterState.
						SendGameMasterState( GameState.e_Menu );
					}
				} else {
					Application.LoadLevel( "MenuGame" );
				}
			}
		}
		
		// SKIP STARTGRID LOGIC if bblock==true
		if( !bblock ) 
		{

			// Logs (offline or online)
			int linecount = 10;
			// Draws up to 10 log lines, newest at the bottom. Each older line sits 12 px higher
			// with half the alpha of the one below.
			int yline = START_LOGLINES_Y  - 20;
			if( m_logs_entries.Count > 0 ) {
				Color save2 = st2.normal.textColor , savec = stblack.normal.textColor;
				float fade = 1.0f;

				for(int i= (m_logs_entries.Count-1);i>=0;i--)
				{
					GameMaster.TextLogs mytxtlog = m_logs_entries[ i ];
					string entry = mytxtlog.sender +"-"+ mytxtlog.text;
					yline -= 12;
					GUI.Label( new Rect(5, yline, Screen.width, 20), entry , st2 );
					GUI.Label( new Rect(6, yline+1, Screen.width, 20), entry , stblack );
					linecount--;
					if( linecount == 0 ) {
						break;
					}
					//fading effect
					Color col = st2.normal.textColor;
					// Halving the alpha for each older line makes the lines fade toward the top.
					// The colours are restored after the loop.
					col.a/=2.0f;
					st2.normal.textColor = col;
					col = stblack.normal.textColor;
					col.a/=2.0f;
					stblack.normal.textColor = col;
				}
				

				// Fading Old lines...
				st2.normal.textColor = save2;
				stblack.normal.textColor = savec;
				// After 5 s with no new entry, the oldest entry is dropped. The timestamp is then
				// set 2 s back, so the next drop comes 3 s later.
				if( m_time_last_log + 5.0f < Time.time ) {
					m_logs_entries.RemoveAt( 0 );
					m_time_last_log = Time.time-2.0f;
				}
			}
		}
		
		if( m_rankings.Count > 0 && !bblock )
		{
			string rank_string;
			// The local player's line also shows the points earned for that place.
			int local_player_index = GetLocalPlayerIndex();
			for(int i=0;i<m_rankings.Count;i++)
			{
				rank_string = string.Empty + (i+1)+"-"+m_rankings[ i ].m_name;
				//local player
				if(local_player_index != -1 && ( m_rankings[i] == m_players[ local_player_index ] ) )
				{
					rank_string = rank_string + "**=>  +"+ GetRankPoints( m_players[ local_player_index ] ) + " Points added** " + m_KongName ;
				}
				//shadow
				st.normal.textColor = Color.grey;
				// Grey shadow offset by one pixel, then black text. Each place is 20 px below the
				// last.
				GUI.Label( new Rect(21,121+(i*20), 600,20), rank_string , st );
				//real string...
				st.normal.textColor = Color.black;
				GUI.Label( new Rect(20,120+(i*20), 600,20), rank_string , st );
			}
		}
		
		GUI.EndGroup();
		
		
	}
	
	// Process a gathering insertion sort
	private int InsertScore( List<Player> sortedList_in , Player p_in )
	{
		// Keeps the list sorted by points, highest first, and puts a newcomer before others with
		// equal points. For example, inserting 20 into [30,20] gives index 1 and [30,20new,20]. It
		// returns 0 for an empty list and -1 when appended at the end.
		if( sortedList_in.Count == 0 ) {
			sortedList_in.Add( p_in );
			return 0;
		}
		for(int i=0;i<sortedList_in.Count;i++)
		{
			if( p_in.m_points >= sortedList_in[ i ].m_points )
			{
				sortedList_in.Insert( i , p_in );
				return i;
			}
		}
		
		sortedList_in.Add( p_in );
		return -1;
	}
	
	private void OnGUIEndRace( int windowID )
	{
		//display the list of players with payers sorted
		List<Player> list = new List<Player>();
		// Rebuilds the sorted list from the occupied slots on every GUI call, so the standings
		// follow point updates as they arrive.
		string name = "";
		
		// Ordonnancement des Joueurs
		for(int i=0;i<m_players.Count;i++)
		{
			if( !m_players[ i ].IsFree() )
			{
				InsertScore( list , m_players[ i ] );
			}
		}
		
		//Veeeery long and dirty...... (no API to resize a table...)
		GUI.BeginGroup( new Rect( 0 , 0 , Screen.width-200 , Screen.height-150) );
		
		GUILayout.BeginHorizontal();
		// An empty label used as a spacer row under the window title.
		GUILayout.Label(" ");
		GUILayout.EndHorizontal();
		
		GUILayout.BeginVertical();
		
			// Scrollable part:
			m_PanelscrollPosition = GUILayout.BeginScrollView( m_PanelscrollPosition );
		
			// One box per occupied player, showing total points and name.
			GUILayout.BeginVertical();	
			for(int i=0;i<list.Count;i++)
			{
				Player p_in = list[ i ];
				name = "[ "+p_in.m_points+" ] - "+p_in.m_name;
				GUILayout.Box( name );
			}
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
			
			
			// We use a TRICK:
			// Instead of stoping the game, we set the race time to a far away value so that the countdown timer shows 0
			// The ui goes to next menu...
			if( Network.isServer && GUILayout.Button ("Next Round>>") )
			{
				// The host can skip the wait. Moving the finish time 25 s into the past makes
				// OnGUI's 25-second check pass on its next run.
				m_racetime_complete = Time.time-25.0f;
			}
			
		GUILayout.EndVertical();
		

		GUILayout.FlexibleSpace();
		
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Does nothing and returns false without a slot. RPCMode.All includes the sender, so this peer
	/// updates its own slot through UpdatePlayerState too.
	/// </summary>
	public bool	SendMyState( GameState state_in )
	{
		int idx = GetMyNeworkIndex();
		if( idx == -1 ) {
			return false;
		}
		networkView.RPC("UpdatePlayerState", RPCMode.All , Network.player.guid , (int)state_in );
		return true;
	}
	
	/// <summary>
	/// Same pattern as SendMyState: every peer, this one included, renames the slot that has this
	/// peer's guid.
	/// </summary>
	public bool SendMyName()
	{
		int idx = GetMyNeworkIndex();
		if( idx == -1 ) {
			return false;
		}
		
		networkView.RPC("UpdatePlayerName", RPCMode.All , Network.player.guid , m_MyName );
		return true;
	}


	/// <summary>
	/// Only the host can send this. It updates itself directly because the RPC goes to the others
	/// only, and UpdateGameMasterState ignores the call on a host.
	/// </summary>
	public bool SendGameMasterState( GameState state_in )
	{
		if( !Network.isServer ) {
			return false;
		}
		GameState old_state = m_gamemaster_state;
		m_gamemaster_state = state_in;
		//Host update alse the GameState Directly
		OnUpdateGameMasterState( old_state );
		networkView.RPC("UpdateGameMasterState", RPCMode.Others , (int)state_in );
		return true;
	}
	
	//-----------------------------------------------
	// Game State Machine - Server Response
	//-----------------------------------------------
	[RPC]
	private void UpdateGameMasterState( int state_in)
	{

		if( !Network.isServer )
		{
			GameState oldstate = m_gamemaster_state;
			
			// The int is cast straight back to GameState, so host and clients must share the same
			// enum order.
			m_gamemaster_state = (GameState)state_in;
			OnUpdateGameMasterState( oldstate );
		} else {
			//Shall not happen
			Debug.Log("**ERROR**  UpdateGameMasterState  shall not be received ba Server !!");
		}
	}

	[RPC]
	private void UpdatePlayerState( string guid_in , int state_in )
	{
		// Unknown or freed guids are ignored.
		int idx = GetPlayerIdx( guid_in );
		if( idx != -1 )
		{
			GameState oldstate = m_players[ idx ].m_gamestate;
			GameState newstate = (GameState)state_in;
			m_players[ idx ].m_gamestate = newstate;
			OnUpdateClientState( idx , oldstate );
			Debug.Log("Player["+idx+"] - "+m_players[ idx ].m_name+"  => UpdateState("+newstate.ToString()+")" );
		}
	}
	
	[RPC]
	private void UpdatePlayerName( string guid_in , string name_in )
	{
		int idx = GetPlayerIdx( guid_in );
		if( idx != -1 )
		{
			m_players[ idx ].m_name = name_in;
		}
	}

	[RPC]
	private void	UpdatePlayerPoints( string playerguid_in ,  int playerspoints_in )
	{
		// Replaces, not adds. The host has already added the race's points, so clients take its
		// total.
		int idx = GetPlayerIdx( playerguid_in );
		if( idx != -1 )
		{
			m_players[ idx ].m_points = playerspoints_in;
			Debug.Log("UpdatePlayerPoints("+m_players[ idx ].m_name+") = " + m_players[ idx ].m_points );
		}
	}
	
	[RPC]
	private bool SpawnThisPlayer( NetworkViewID viewID , string playername_in ,  int player_pos_in , string player_prefab_name_in , Vector3 position_in , Quaternion rotation_in )
	{
		PlayerType playertype;
		
		// isMine is true only on the peer that allocated the view id, which makes that peer's copy
		// local and every other copy networked.
		if( viewID.isMine ) {
			playertype  = PlayerType.e_LocalPlayer;
		} else {
			playertype  = PlayerType.e_NetPlayer;
		}
		Player newplayer = SpawnPlayer( playername_in , player_pos_in , player_prefab_name_in , playertype , viewID );
		if( newplayer != null ) {
			newplayer.m_car.transform.position = position_in;
			newplayer.m_car.transform.rotation = rotation_in;
			return true;
		}
		return false;
	}

	//-----------------------------------------------
	// Incoming RPCs - Server Messages
	//-----------------------------------------------
	// Welcome the new player with it's dat ( player name like "PLAYER0" etc.. :/ )
	// Every client will store this name
	[RPC]
	private void WelcomePlayer( int playeridx_in , string playerguid_in , int gamemaster_state_in , int current_track_in)
	{
		// Sent buffered to all peers, so every client gets it, but only the newcomer matches the
		// guid. That client claims the given slot as local and takes the host's session state and
		// track.
		if( !Network.isServer )
		{
			if( Network.player.guid == playerguid_in )
			{
				m_players[ playeridx_in ].ResetPlayer();
				m_players[ playeridx_in ].m_gamestate = GameState.e_Menu;
				m_players[ playeridx_in ].m_guid = playerguid_in;
				m_players[ playeridx_in ].m_type = PlayerType.e_LocalPlayer;
				m_players[ playeridx_in ].m_name = m_MyName;
				m_gamemaster_state = (GameState)gamemaster_state_in;
				m_current_track = current_track_in;
				
				//send my name right now...
				SendMyName();
				// Announces the arrival in chat under this peer's own name.
				ChatMessage( " is connected" );
			} else {
				Debug.Log(" 'WelcomePlayer' RPC! => PLAYER NOT FOUND");
			}
		} else {
			Debug.Log("Server shall  NOT receive 'WelcomePlayer' RPC!");
		}
		DumpPlayers();
	}
	
	
	// Server tells us that a player has locally joined the game..
	[RPC]
	private void AddPlayer( string playerguid_to , int playeridx_in , int player_gamestate_in , string player_name_in , string player_guid_in )
	{
		// Applies only on the client the host addressed, filling one remote slot as a networked
		// player with the host's name, state and guid.
		if( !Network.isServer )
		{
			if( Network.player.guid == playerguid_to )
			{
				//Add Simple Player
				m_players[ playeridx_in ].ResetPlayer();
				m_players[ playeridx_in ].m_type = PlayerType.e_NetPlayer;
				m_players[ playeridx_in ].m_gamestate = (GameState)player_gamestate_in;
				m_players[ playeridx_in ].m_name = player_name_in;
				m_players[ playeridx_in ].m_guid = player_guid_in;
			}
		}
	}
	
	[RPC]
	private void ByePlayer( string playerguid )
	{
		// Clients free the departed player's slot. The host already did so in
		// OnPlayerDisconnected.
		if( !Network.isServer )
		{
			int idx = GetPlayerIdx( playerguid );
			if( idx != -1 ) {
				m_players[ idx ].ResetPlayer();
			}
		} else {
			Debug.Log("Server shall  NOT receive 'WelcomePlayer' RPC!");
		}
		DumpPlayers();
	}

	[RPC]
	private void LaunchSpectaror( string playerguid_to , string levelname )
	{
		// Only the addressed client acts, and only if it already has a slot. It reports that it is
		// spectating, then loads the track named by the host.
		if( Network.player.guid == playerguid_to )
		{
			int idx = GetPlayerIdx( playerguid_to );
			if( idx != -1 ) {
				SendMyState( GameState.e_Spectate );
				m_startlevel_mode = StartLevelMode.e_OnlineRace;
				Application.LoadLevel( levelname  );
			}
		}
	}

}
