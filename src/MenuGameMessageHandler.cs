/*
 * Drives the main menu and the track-selection screen for both training and multiplayer. Setup
 * runs on the first Update and picks the starting panel from the GameMaster's online state. Button
 * clicks arrive through GUIButtonMouseClick, and the Network* methods react to connection events.
 * The selected track lives in the GameMaster, and every change is redrawn by UpdateTrackGUI. In
 * multiplayer, only the server changes the track or starts the race, and it pushes both to all
 * peers through the SelectTrack and LaunchGame RPCs.
 */
using UnityEngine;

public class MenuGameMessageHandler : MonoBehaviour 
{
    public enum GameMode
    {
        e_Training,
        e_Multiplayer
    }

    Transform m_Main;
    Transform m_SelectTrack;
    public GameMode m_GameMode;

    Texture2D m_track_vignette_null;

    GameMaster m_GM;
    /// <summary>
    /// Makes the setup in FirstInit run only once; Update checks it.
    /// </summary>
    bool m_bFirstInit = false;

    void Start()
    {
        networkView.group = 1;
    }

    void FirstInit()
    {
        // The Game root object must exist with a GameMaster component, because m_GM is used
        // without null checks afterwards.
        m_GM = GameObject.Find("/Game").GetComponent<GameMaster>();
        m_GM.m_current_track = 0;   // start at track 1 (Backtoth.) 

        m_Main = transform.Find("/GUI/Main");
        m_SelectTrack = transform.Find("/GUI/SelectTrack");

        m_bFirstInit = true;
    }

    /// <summary>
    /// All the work here happens on the first frame; later frames do nothing.
    /// </summary>
    void Update()
    {

        if (!m_bFirstInit)
        {
            FirstInit();
            m_GM.AddLog("[TIPS]", "You can change your Nickname in the Option section");

            // if not authenticated go to solo race
            if (!m_GM.IsOnline())
            {
                m_GameMode = GameMode.e_Training;
                m_Main.gameObject.SetActiveRecursively(true);
                m_SelectTrack.gameObject.SetActiveRecursively(false);
            }
            else
            {
                m_GameMode = GameMode.e_Multiplayer;

                GameObject.Find("/Game").GetComponent("ConnectGUI").SendMessage("Show" ,false);

                // tell everybody we are back to main menu
                m_GM.SendMyState(GameState.e_Menu);

                m_Main.gameObject.SetActiveRecursively(false);
                m_SelectTrack.gameObject.SetActiveRecursively(true);
                m_GM.SetChatVisible(true);

                m_GM.AddLog("[game]", "Back to the Race selection...");

                UpdateTrackGUI();
            }
            
        }

    }

    /// <summary>
    /// Shows the previous and next arrows only where a neighbour track exists. Shows the locked
    /// overlay for track indices above 1. With three tracks and current 0, prev is hidden, next is
    /// shown and locked is hidden; with current 2, prev is shown, next is hidden and locked is
    /// shown.
    /// </summary>
    void UpdateTrackGUI()
    {
        // update sel track gui
        int idxprev = m_GM.m_current_track - 1;
        int idxnext = m_GM.m_current_track + 1;

        Debug.Log("idxprev=" + idxprev + "  m_current_track=" + m_GM.m_current_track + "  idxnext=" + idxnext);
        if (idxprev < 0)
        {
            transform.Find("/GUI/SelectTrack/GUISelectPrevTRACK").SendMessage("SetVisible", false);
        }
        else
        {
            transform.Find("/GUI/SelectTrack/GUISelectPrevTRACK").SendMessage("SetVisible", true);
        }

        // Indexed by the current track, so m_track_vignettes needs an entry for every index in
        // m_tracknames.
        transform.Find("/GUI/SelectTrack/GUITrackCurrent").GetComponent("guitexture").
                SendMessage("SetTexture", m_GM.m_track_vignettes[m_GM.m_current_track]);

        if (idxnext >= m_GM.m_tracknames.Length)
        {
            transform.Find("/GUI/SelectTrack/GUISelectNextTRACK").SendMessage("SetVisible", false);
        }
        else
        {
            transform.Find("/GUI/SelectTrack/GUISelectNextTRACK").SendMessage("SetVisible", true);
        }

        transform.Find("/GUI/SelectTrack/GUITrackLocked").SendMessage("SetVisible", (m_GM.m_current_track > 1));

        // An online client loses every selection control and only mirrors the server's choice
        // through the SelectTrack RPC.
        if (m_GM.IsOnline() && !Network.isServer)
        {
            transform.Find("/GUI/SelectTrack/GUISelectPrevTRACK").SendMessage("SetVisible", false);
            transform.Find("/GUI/SelectTrack/GUISelectNextTRACK").SendMessage("SetVisible", false);
            transform.Find("/GUI/SelectTrack/GUISelectATrack").SendMessage("SetVisible", false);
            transform.Find("/GUI/SelectTrack/GUISelectTrackGo").SendMessage("SetVisible", false);
        }
        else
        {
            transform.Find("/GUI/SelectTrack/GUISelectATrack").SendMessage("SetVisible", true);
            transform.Find("/GUI/SelectTrack/GUISelectTrackGo").SendMessage("SetVisible", true);
        }

        
    }

   

    /// <summary>
    /// Once hosting is ready, the server sees the same track-selection screen with chat that a
    /// client sees after connecting.
    /// </summary>
    void NetworkHostingReady()
    {
        Debug.Log("NetworkHostingReady...");
        m_GM.AddLog("[infos]", "Hosting Ready...");

        m_Main.gameObject.SetActiveRecursively(false);
        m_SelectTrack.gameObject.SetActiveRecursively(true);
        m_GM.SetChatVisible(true);

        UpdateTrackGUI();
    }

    void NetworkConnecting()
    {
        Debug.Log("NetworkConnecting...");
        m_GM.AddLog("[infos]", "Connecting...");
    }

    void NetworkConnected()
    {
        Debug.Log("NetworkConnected...");
        m_GM.AddLog("[infos]", "Connected...");

        m_Main.gameObject.SetActiveRecursively(false);
        m_SelectTrack.gameObject.SetActiveRecursively(true);
        m_GM.SetChatVisible(true);

        UpdateTrackGUI();
    }

    /// <summary>
    /// A disconnect or a failed connection returns to the main panel and hides chat.
    /// </summary>
    void NetworkDisconnect()
    {
        Debug.Log("NetworkDisconnect...");

        m_Main.gameObject.SetActiveRecursively(true);
        m_SelectTrack.gameObject.SetActiveRecursively(false);
        m_GM.SetChatVisible(false);
    }


  

    /// <summary>
    /// Runs on a peer when another player joins. The server broadcasts its current track so the new
    /// client's screen matches; RPCMode.All re-runs SelectTrack on the server too.
    /// </summary>
    void OnPlayerConnected(NetworkPlayer player)
    {
        if (Network.isServer)
        {
            networkView.RPC("SelectTrack", RPCMode.All, m_GM.m_current_track);
        }
    }

    void NetworkConnectionFailed()
    {
        Debug.Log("NetworkConnectionFailed...");

        m_GM.AddLog("[infos]", "Connection Failed...");

        m_Main.gameObject.SetActiveRecursively(true);
        m_SelectTrack.gameObject.SetActiveRecursively(false);
        m_GM.SetChatVisible(false);
    }
    void GUIButtonMouseClick(GameObject obj_in)
    {
        Debug.Log("GUIButtonMouseClick(from=" + obj_in.name);

        if (obj_in.name == "GUITraining")
        {
            m_GameMode = GameMode.e_Training;
            m_Main.gameObject.SetActiveRecursively(false);
            m_SelectTrack.gameObject.SetActiveRecursively(true);

            UpdateTrackGUI();


        }

        // Both panels are hidden while the connect GUI is up. NetworkHostingReady or
        // NetworkConnected brings track selection back later.
        if (obj_in.name == "GUIMultiPlayer")
        {
            m_GM.AddLog("[TIPS]", "Press F1 to toggle Chat On/Off");

            m_GameMode = GameMode.e_Multiplayer;

            GameObject.Find("/Game").GetComponent("ConnectGUI").SendMessage("Show", true);

            m_Main.gameObject.SetActiveRecursively(false);
            m_SelectTrack.gameObject.SetActiveRecursively(false);

            UpdateTrackGUI();

        }

        if (obj_in.name == "GUISelectTrackBack")
        {
            // Leaving track selection takes the GameMaster offline before the main panel comes
            // back.
            m_GM.SetOnline(false, false);

            m_Main.gameObject.SetActiveRecursively(true);
            m_SelectTrack.gameObject.SetActiveRecursively(false);
        }

        // Training loads the track scene at once. In multiplayer, only the server acts, and only
        // with at least one connection; clients never reach this because their Go button is
        // hidden.
        if (obj_in.name == "GUISelectTrackGo")
        {
            if (m_GameMode == GameMode.e_Training)
            {
                m_GM.m_startlevel_mode = GameMaster.StartLevelMode.e_OfflineRace;
                Application.LoadLevel(m_GM.m_tracknames[m_GM.m_current_track]);

            }
            else
            {
                if (m_GameMode == GameMode.e_Multiplayer)
                {
                    if (Network.isServer)
                    {
                        if (Network.connections.Length > 0)
                        {
                            // tell server i am ready to launch
                            m_GM.SendGameMasterState(GameState.e_LevelLoaded);

                            // tell everybody to load level
                            networkView.RPC("LaunchGame", RPCMode.All, m_GM.m_current_track);
                        }
                        else
                        {
                            m_GM.AddLog("[game]", "You are Alone, please wait at least one player");
                        }
                    }
                }
            }

        }

        if (obj_in.name == "GUISelectPrevTRACK")
        {
            // Clamped at 0, so pressing prev on the first track keeps it selected.
            m_GM.m_current_track--;
            if (m_GM.m_current_track < 0)
            {
                m_GM.m_current_track = 0;
            }
            UpdateTrackGUI();

            // Only the server broadcasts the new index. The RPC also redraws its own screen a
            // second time through SelectTrack.
            if (m_GameMode == GameMode.e_Multiplayer && Network.isServer)
            {
                networkView.RPC("SelectTrack", RPCMode.All, m_GM.m_current_track);
            }
        }
        if (obj_in.name == "GUISelectNextTRACK")
        {
            m_GM.m_current_track++;
            // Clamped to the last index, so next on the final track keeps it selected.
            if (m_GM.m_current_track >= m_GM.m_tracknames.Length)
            {
                m_GM.m_current_track = m_GM.m_tracknames.Length - 1; ;
            }

            UpdateTrackGUI();

            if (m_GameMode == GameMode.e_Multiplayer && Network.isServer)
            {
                networkView.RPC("SelectTrack", RPCMode.All, m_GM.m_current_track);
            }

        }

        if (obj_in.name == "GUIOptions")
        {
            Application.LoadLevel("Options");
        }
    }

    [RPC]
    void SelectTrack(int selected_track_in)
    {
        // An out-of-range index from the network is ignored, leaving the current selection and GUI
        // unchanged.
        if (selected_track_in < 0 || selected_track_in >= m_GM.m_tracknames.Length)
        {
            return;
        }
        m_GM.m_current_track = selected_track_in;
        UpdateTrackGUI();
    }

    [RPC]
    void LaunchGame(int selected_track_in)
    {
        // The same range check applies, so an invalid index never loads a scene.
        if (selected_track_in < 0 || selected_track_in >= m_GM.m_tracknames.Length)
        {
            return;
        }
        m_GM.m_current_track = selected_track_in;

        string trackname = m_GM.m_tracknames[m_GM.m_current_track];
        Debug.Log("[RPC]LaunchGame() =>" + trackname);

        // Player indexes are reset and online-race mode is set before the scene load, so the track
        // scene starts from that state.
        m_GM.ResetPlayerIndexes();
        m_GM.m_startlevel_mode = GameMaster.StartLevelMode.e_OnlineRace;
        m_GM.SetChatVisible(false);
        Application.LoadLevel(trackname);
    }
   
    
    
}
