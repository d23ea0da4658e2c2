/*
 * Holds one player slot: its index, type, game state, name, car transform, network flag, race
 * progress, finish time, identifier and points. A slot counts as free while its type is unset.
 * ResetPlayer destroys any car and returns every field to that free state, while DeleteCar removes
 * only the car and keeps the rest.
 */
using UnityEngine;


/////////////////////////////////////////////////
// Reprensent a player and store informations
/////////////////////////////////////////////////
public class Player
{
    
 public Player(int idx_in)
 {
        m_index = idx_in;
        // Every new slot starts in the free state, so IsFree is true until a type is assigned.
        ResetPlayer();
 }


    // is empty
    public bool IsFree()
    {
        return m_type == PlayerType.e_UnsetPlayerType;
    }


 // it the player disconected, destroy and release the prefab pawn
 public void ResetPlayer()
 {
        // Unity's bool test on a Transform is false for one whose object is already destroyed, so
        // a car that is gone is skipped.
        if (m_car)
            Object.Destroy(m_car.gameObject, 0);

        m_type = PlayerType.e_UnsetPlayerType;
        m_gamestate = GameState.e_NotSet;
        m_car = null;
        m_name = "unamed";
        m_bnetworked = false;
        m_current_racetrigger = -1;
        m_time_race_complete = 0f;
        m_guid = string.Empty;
        m_points = 0;
 }

 public void DeleteCar()
 {
        if (m_car)
            Object.Destroy(m_car.gameObject, 0);
        m_car = null;
 }

    

    /// <summary>
    /// Owned by this slot: both ResetPlayer and DeleteCar destroy its whole GameObject.
    /// </summary>
    public Transform    m_car;

    public bool         m_bnetworked = false;
    public float         m_time_race_complete;
    public string       m_guid;
    public int          m_points = 0;

    // Player type
    public PlayerType   m_type      = PlayerType.e_UnsetPlayerType;
    public GameState    m_gamestate = GameState.e_NotSet ;
    public string       m_name      = "unamed";
    public int          m_index     = -1;
    public int          m_current_racetrigger = -1;
};

public enum GameState
{
    e_NotSet,
    e_Menu,
    e_LevelLoaded,
    e_StartingGrid,
    e_Racing,
    e_Spectate
}

public enum PlayerType
{
    e_UnsetPlayerType,
    e_LocalPlayer,
    e_NetPlayer,
    e_AIPlayer
}
