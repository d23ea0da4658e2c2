/*
 * Sets up a race scene and draws its on-screen buttons. Start makes sure a root object named Game
 * exists. The first OnGUI pass takes that object's GameMaster and, by its start mode, hides the
 * debug buttons and then either begins an offline race or joins the online one, as a spectator
 * with a car or by reporting the level loaded. Later passes blink a notice to a spectating local
 * player and, while m_bshowGUI is true, show buttons that start a race or spawn cars.
 */
using UnityEngine;

public class gui : MonoBehaviour {

	/// <summary>
	/// Instantiated by Start only when the scene has no root object named Game.
	/// </summary>
	public Transform m_prefabGame;

	private bool m_bInit;
	private GameMaster m_GM;


	/// <summary>
	/// When true, OnGUI draws the debug buttons; FirstInit clears it for both offline and online
	/// races.
	/// </summary>
	public bool m_bshowGUI = true; 


	/// <summary>
	/// st1 draws the black shadow and st2 the yellow text of the spectator notice; their colors are
	/// set in OnGUI.
	/// </summary>
	GUIStyle st1 = new GUIStyle();
	GUIStyle st2 = new GUIStyle();

	// Use this for initialization
	void Start () {
		Application.runInBackground = true;

		if(!GameObject.Find( "/Game")) {
			Object o = Instantiate(m_prefabGame, Vector3.zero, Quaternion.identity);
			// Renamed because Instantiate appends "(Clone)" to the name, and FirstInit and the
			// buttons look the object up as /Game.
			o.name = "Game";
		}
	}
	
	void FirstInit() {

		m_GM = GameObject.Find("/Game").GetComponent<GameMaster>();
		
		if(m_GM.m_startlevel_mode == GameMaster.StartLevelMode.e_OfflineRace) {
			m_bshowGUI = false;
			InitOfflineRace();
		}

		if(m_GM.m_startlevel_mode == GameMaster.StartLevelMode.e_OnlineRace) {
			m_bshowGUI = false;

			int ni = m_GM.GetMyNeworkIndex();
			if(ni != -1) {
				if(m_GM.m_players[ni].m_gamestate == GameState.e_Spectate) {
					// A spectating player gets a local car at the first point of /IA/spawnpoints,
					// and a chat message says it waits for the next round.
					Player pl = m_GM.SpawnPlayer(m_GM.m_MyName, ni, "iriscar-cs", PlayerType.e_LocalPlayer, NetworkViewID.unassigned);
					m_GM.ChatMessage("enters the game, waiting next round...");
					Path path = transform.Find("/IA/spawnpoints").GetComponent("Path") as Path;

					if(pl != null) {
						pl.m_car.transform.position = path.m_points[0].gameObject.transform.position;
						pl.m_car.transform.rotation = path.m_points[0].gameObject.transform.rotation;
						
						Camera.main.GetComponent("FixedCam").SendMessage("AddCar", pl.m_car);
						Camera.main.GetComponent("FixedCam").SendMessage("SelectNextCar");

					}
				} else {
					// Sending on group 0 is switched on before the state e_LevelLoaded is sent.
					Network.SetSendingEnabled(0, true);
					m_GM.SendMyState(GameState.e_LevelLoaded);
				}
			}
		}
	}

	void InitOfflineRace() {


		m_GM.InitializeOfflineRace(7, 7);
		Camera.main.GetComponent("FixedCam").SendMessage("AddCar", m_GM.m_players[7].m_car);

		Camera.main.GetComponent("FixedCam").SendMessage("SelectNextCar");
	}

	void OnGUI () {

		// FirstInit runs in the first OnGUI pass, after Start has created Game, because m_GM below
		// depends on it.
		if(!m_bInit) {
			FirstInit();
			m_bInit = true;
		}

		int ni = m_GM.GetMyNeworkIndex();
		if(ni != -1 && m_GM.m_players[ni].m_gamestate == GameState.e_Spectate) {
			// Whole seconds make the notice blink: at Time.time 3.4 the count is 3 and it is
			// drawn, at 4.2 it is 4 and hidden.
			int ct = (int) Time.time;
			if((ct%2)==1) {
				st1.normal.textColor = Color.black;
				st2.normal.textColor = Color.yellow;
				
				
				GUI.Label(new Rect(Screen.width/2-50,10,400,20), "[Training while Next Online Race Round Begin]", st1);
				// The yellow text sits one pixel up and left of the black copy, so the black shows
				// as a shadow.
				GUI.Label(new Rect(Screen.width/2-50-1,9,400,20), "[Training while Next Online Race Round Begin]", st2);



			}

		}

		//DEBUG STUFF !
		if(!m_bshowGUI) return;

		if(GameObject.Find("/Game")) {

			if(GUI.Button(new Rect(450,10, 100, 15), "Offline Race")) {
				GameMaster GM = GameObject.Find("/Game").GetComponent<GameMaster>();
				GM.InitializeOfflineRace(7, 7);
				Camera.main.GetComponent("FixedCam").SendMessage("AddCar", GM.m_players[7].m_car);

				Camera.main.GetComponent("FixedCam").SendMessage("SelectNextCar");
			}

			if(GUI.Button(new Rect(350,10, 100, 15), "Spawn IA")) {

				Path path = transform.Find("/IA/spawnpoints").GetComponent("Path") as Path;
				if(path) {
					GameMaster GM = GameObject.Find("/Game").GetComponent<GameMaster>();
					// The index of a free AI slot is passed to SpawnPlayer; the car is placed only
					// when SpawnPlayer returns a player.
					ni = GM.FindFreePlayer(GameMaster.null_netplayer, PlayerType.e_AIPlayer);


					Player pl = GM.SpawnPlayer("AI", ni, "iriscar-cs", PlayerType.e_AIPlayer, NetworkViewID.unassigned);

					if(pl != null) {
						pl.m_car.transform.position = path.m_points[0].gameObject.transform.position;
						pl.m_car.transform.rotation = path.m_points[0].gameObject.transform.rotation;
						
						VehicleScript vs = (VehicleScript)pl.m_car.gameObject.GetComponent("VehicleScript");
						if(vs) {
							
							Debug.Log("Vehicle Script Found");
							vs.StartAsIACar();
							
						}
						
						
						Camera.main.GetComponent("FixedCam").SendMessage("AddCar", pl.m_car);
						
					}
				}
			}


			// Spawns an AI car at the first spawn point and a keyboard-driven car at the first
			// point of /IA/optimal, then has the camera select a car and step its mode twice.
			if(GUI.Button(new Rect(550,10, 100, 15), "test dep.")) {
				
				Path path = transform.Find("/IA/spawnpoints").GetComponent("Path") as Path;

				if(path) {

					
					GameMaster GM = GameObject.Find("/Game").GetComponent<GameMaster>();

					Player pl = GM.SpawnPlayer("AI", -1, "iriscar-cs", PlayerType.e_AIPlayer, NetworkViewID.unassigned);
					

					if(pl != null) {
						pl.m_car.transform.position = path.m_points[0].gameObject.transform.position;
						pl.m_car.transform.rotation = path.m_points[0].gameObject.transform.rotation;
						
						VehicleScript vs = (VehicleScript)pl.m_car.gameObject.GetComponent("VehicleScript");
						if(vs) {
							
							Debug.Log("Vehicle Script Found");
							vs.StartAsIACar();
							
						}

						Camera.main.GetComponent("FixedCam").SendMessage("AddCar", pl.m_car);
					}

					Player pl2 = GM.SpawnPlayer("AI", -1, "iriscar-cs", PlayerType.e_AIPlayer, NetworkViewID.unassigned);
					
					if(pl2 != null) {
						Path path2 = transform.Find("/IA/optimal").GetComponent("Path") as Path;

						pl2.m_car.transform.position = path2.m_points[0].gameObject.transform.position;
						pl2.m_car.transform.rotation = path2.m_points[0].gameObject.transform.rotation;

						VehicleScript vs= (VehicleScript)pl2.m_car.gameObject.GetComponent("VehicleScript");
						if(vs) {
							
							Debug.Log("Vehicle Script Found");
							vs.StartAsKeyboardCar();
							
						}
						
						Camera.main.GetComponent("FixedCam").SendMessage("AddCar", pl2.m_car);

						Camera.main.GetComponent("FixedCam").SendMessage("SelectNextCar");
						Camera.main.GetComponent("FixedCam").SendMessage("SelectNextCameraMode");
						Camera.main.GetComponent("FixedCam").SendMessage("SelectNextCameraMode");
					}


				}
			}
		}
	}
}
