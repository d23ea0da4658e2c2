/*
 * Runs the online lobby: Awake points the master server, NAT facilitator and connection tester at
 * one host and starts the connection test, and Update then polls that test every frame until a
 * final status sets doneTesting. Once Show(true) is called, OnGUI draws a window whose MakeWindow
 * callback offers hosting and a master-server host list with Connect buttons while disconnected,
 * or a Disconnect button otherwise. The test result also sets filterNATHosts, which hides NAT-only
 * hosts from that list. Outcomes are reported by calling SetOnline on the GameMaster under /Game
 * and by sending a message to /GUI.
 */
using UnityEngine;

[System.Serializable]
public class ConnectGUI : MonoBehaviour {

	public string gameName = "Multiplayer";
	public int serverPort = 25002;

	public GUISkin skinToUse;

	float timeoutHostList;
	/// <summary>
	/// Starting at -1000 makes the first MakeWindow pass request the host list at once, since
	/// realtimeSinceStartup is already past -990; after that the list refreshes every
	/// hostListRefreshTimeout seconds.
	/// </summary>
	float lastHostListRequest = -1000;
	float hostListRefreshTimeout = 10;

	ConnectionTesterStatus natCapable = ConnectionTesterStatus.Undetermined;
	bool filterNATHosts;

	/// <summary>
	/// probingPublicIP and timer belong to the PublicIPPortBlocked branch of TestConnection: one
	/// marks that a NAT probe has started, the other is the time after which the probe gives up.
	/// </summary>
	bool probingPublicIP;
	bool doneTesting;
	float timer;

	/// <summary>
	/// Centred 600x500 window, sized from the screen at construction time.
	/// </summary>
	Rect windowRectMaxi = new Rect (Screen.width / 2 - 300, Screen.height / 2 - 250, 600, 500);
	Rect windowRectMini = new Rect (0, 0, 0, 0);

	Rect windowRect;
	bool hideTest = true;
	string testMessage = "Undetermined NAT capabilities";

	string hostingIP_hamachi = "203.0.113.10";
	string hostingIP_internet = "203.0.113.20";
	public string hostingIP = "203.0.113.20";

	// GUI hides/show
	bool bShowGUI = false;
	bool doneTestingNAT;

	public ConnectGUI () {
		windowRect = windowRectMaxi;
	}

	public void Show(bool yesno) {
		bShowGUI = yesno;
	}

	// Events
	public void OnFailedToConnectToMasterServer(NetworkConnectionError info) {
		// Both failure handlers do the same thing: they mark the game offline, neither hosting nor
		// serving, and tell /GUI that the connection failed.
		Debug.Log(info);
		((GameMaster)GameObject.Find("/Game").GetComponent("GameMaster")).SetOnline(false, false);
		GameObject.Find("/GUI").SendMessage("NetworkConnectionFailed");
	}

	public void OnFailedToConnect(NetworkConnectionError info) {
		Debug.Log(info);
		((GameMaster)GameObject.Find("/Game").GetComponent("GameMaster")).SetOnline(false, false);
		GameObject.Find("/GUI").SendMessage("NetworkConnectionFailed");
	}

	public void OnGUI () {
		// Nothing is drawn until Show(true) has been called, and hosting or joining turns it back
		// off.
		if (!bShowGUI) return;

		if (skinToUse) GUI.skin = skinToUse;

		// The window is laid out at the stored rect, which dragging moves, and MakeWindow fills it.
		windowRect = GUILayout.Window (0, windowRect, MakeWindow, "Active Sessions:");
	}

	/// <summary>
	/// All three services share hostingIP and use the consecutive ports 8000, 8001 and 8002.
	/// </summary>
	public void SetupIP() {
		Network.logLevel = NetworkLogLevel.Full;
		MasterServer.ipAddress = hostingIP;
		MasterServer.port = 8000;
		Network.natFacilitatorIP = hostingIP;
		Network.natFacilitatorPort = 8001;
		Network.connectionTesterIP = hostingIP;
		Network.connectionTesterPort = 8002;
	}

	public void Awake () {
		SetupIP();
		// Hack way to get around server port conflicts since we're testing multiple servers on
		// the same system
		serverPort = (int)(serverPort + Random.value * 200);
		// Start the NAT capable check
		natCapable = Network.TestConnection();
		// This check only writes to the log and decides nothing.
		if (Network.HavePublicAddress())
		Debug.Log ("This machine has a public IP address");
		else
		Debug.Log ("This machine has a private IP address");
	}

	public void Update () {
		// Do connection test
		if (!doneTesting)
		TestConnection();
	}

	/// <summary>
	/// Network.TestConnection does not block and returns Undetermined while it is still running, so
	/// Update calls this every frame until a branch sets doneTesting.
	/// </summary>
	public void TestConnection () {	
		// Start/Poll the connection test, report the results in a label
		natCapable = Network.TestConnection();
		switch (natCapable) {
		case ConnectionTesterStatus.Error: 
			testMessage = "Problem determining NAT capabilities";
			doneTesting = true;
			break;
		
		case ConnectionTesterStatus.Undetermined: 
			testMessage = "Undetermined NAT capabilities";
			doneTesting = false;
			break;
		
		case ConnectionTesterStatus.PrivateIPNoNATPunchthrough:
			testMessage = "Cannot do NAT punchthrough, filtering NAT enabled hosts for client connections, local LAN games only.";
			// filterNATHosts makes MakeWindow skip hosts that need NAT punchthrough.
			filterNATHosts = true;
			Network.useNat = true;
			doneTesting = true;
			break;
		
		case ConnectionTesterStatus.PrivateIPHasNATPunchThrough:
			if (probingPublicIP)
				testMessage = "Non-connectable public IP address (port " + serverPort + " blocked), NAT punchthrough can circumvent the firewall.";
			else
				testMessage = "NAT punchthrough capable. Enabling NAT punchthrough functionality.";
			Network.useNat = true;
			doneTesting = true;
			break;
		
		case ConnectionTesterStatus.PublicIPIsConnectable:
			testMessage = "Directly connectable public IP address.";
			Network.useNat = false;
			doneTesting = true;
			break;
		
		// This case is a bit special as we now need to check if we can 
		// circumvent the blocking by using NAT punchthrough
		case ConnectionTesterStatus.PublicIPPortBlocked:
			testMessage = "Non-connectble public IP address (port "+serverPort+" blocked), running a server is impossible.";
			Network.useNat = false;
			// If no NAT punchthrough test has been performed on this public ip, force a test
			if (!probingPublicIP) {
				Debug.Log ("Testing if firewall can be circumnvented");
				// Forces a NAT punchthrough test and gives it ten seconds; for example, a probe
				// started at Time.time 3 gives up after 13 and leaves useNat on.
				natCapable = Network.TestConnectionNAT();
				probingPublicIP = true;
				timer = Time.time + 10;
			}
			// NAT punchthrough test was performed but we still get blocked
			else if (Time.time > timer) {
				probingPublicIP = false; 		// reset
				Network.useNat = true;
				doneTesting = true;
			}
			break;
		
		// This branch and the default one leave doneTesting false, so polling goes on.
		case ConnectionTesterStatus.PublicIPNoServerStarted:
			testMessage = "Public IP address but server not initialized, it must be started to check server accessibility. Restart connection test when ready.";
			break;
		
		default: 
			testMessage = "Error in test routine, got " + natCapable;
			break;
		}
	}

	public void HostSession() {
		bool useNat = true;
		// Allows 7 connections on the port that Awake randomised.
		NetworkConnectionError err = Network.InitializeServer (7, serverPort, useNat);

		if (err == NetworkConnectionError.NoError) {
			((GameMaster)GameObject.Find("/Game").GetComponent("GameMaster")).SetOnline(true, true);
			GameObject.Find("/GUI").SendMessage("NetworkHostingReady");
			bShowGUI = false;

			// The host registers under the type gameName, with the name "IceRacing" and the comment
			// "track_01", which the list shows as gameName and comment.
			MasterServer.RegisterHost (gameName, "IceRacing", "track_01");
		}
	}

	public void MakeWindow (int id) {
		if (Network.peerType == NetworkPeerType.Disconnected) {
			// Display two buttons: one to host, another to refresh the list
			GUILayout.BeginHorizontal ();
			
			GUILayout.Space (10);

			if (GUILayout.Button (" Host a Session  ")) {
				HostSession();
			}
			
			// Besides the button, the list refreshes itself once hostListRefreshTimeout seconds
			// have passed since the last request, for example at 10.5 s after a request at 0.4 s.
			if (GUILayout.Button ("Refresh available Servers") || Time.realtimeSinceStartup > lastHostListRequest + hostListRefreshTimeout) {
				MasterServer.RequestHostList (gameName);
				lastHostListRequest = Time.realtimeSinceStartup;
			}

			GUILayout.Space (30);
			if (GUILayout.Button ("Back to Main Menu")) {
				Application.LoadLevel ("MenuGame");
			}
			
			GUILayout.FlexibleSpace ();
			
			GUILayout.EndHorizontal ();

			GUILayout.Space (5);

			// PollHostList returns the most recently received list, which may be empty before the
			// first reply arrives.
			HostData[] hostList = MasterServer.PollHostList ();
			
			foreach (HostData element in hostList) {
				GUILayout.BeginHorizontal ();
				
				// A filtered host still gets an empty Begin/EndHorizontal row.
				if (!filterNATHosts || !element.useNat) {
					// Name of the game and the update speed
					string name = element.gameName + " " + element.connectedPlayers + " / " + element.playerLimit;
					GUILayout.Label (name);

					// Buffer space...
					GUILayout.Space (5);
					
					GUILayout.Space (50);
					GUILayout.FlexibleSpace ();
					
					GUILayout.Label (element.comment);
					
					GUILayout.Space (50);
					GUILayout.FlexibleSpace ();
					
					GUILayout.Space (50);

					// Second button that returns true if pressed
					if (GUILayout.Button ("   Connect   ")) {

						GameObject.Find("/GUI").SendMessage("NetworkConnecting");

						// We need to connect to the NATFacilitator here, if we're traversing NAT
						if (element.useNat)
							Debug.Log ("Using Nat punchthrough to connect");
						else
							Debug.Log ("Connecting directly to host");

						var err = NetworkConnectionError.NoError;
						// NAT hosts are reached by guid through the facilitator, and other hosts
						// directly by their address.
						if (element.useNat)
							err = Network.Connect(element.guid);
						else
							err = Network.Connect (element);

						// Log the information and ready the level
						if (err == NetworkConnectionError.NoError) {
							Debug.Log ("Connect() OK...");
							((GameMaster)GameObject.Find("/Game").GetComponent("GameMaster")).SetOnline(true, false);
							GameObject.Find("/GUI").SendMessage("NetworkConnected");
							// Turns network message processing on for the joined session.
							Network.isMessageQueueRunning = true;
							bShowGUI = false;
							// Switches the stored rect to the zero-sized mini rect once connected.
							windowRect = windowRectMini;
						} else {
							Debug.Log ("Connect() FAILED err=" + err);
						}
					}

					GUILayout.Space (50);
				}
				GUILayout.EndHorizontal ();
			}

		} else {
			// Any peer type other than Disconnected, whether server or client, sees only this
			// button.
			if (GUILayout.Button ("Disconnect")) {
				windowRect = windowRectMaxi;
				((GameMaster)GameObject.Find("/Game").GetComponent("GameMaster")).SetOnline(false, false);
				GameObject.Find("/GUI").SendMessage("NetworkDisconnect");
				Application.LoadLevel ("MainMenu");
			}
			
			GUILayout.FlexibleSpace ();
		}

		// The drag handle is a 1000x1000 area placed at the maxi window's offset.
		GUI.DragWindow (new Rect (windowRectMaxi.x, windowRectMaxi.y, 1000, 1000));  // Maximi
	}

	public void Main () {
		// When called, this keeps the lobby component alive across level loads.
		GameObject.DontDestroyOnLoad (this);
	}
}
