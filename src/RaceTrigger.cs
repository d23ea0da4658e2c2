/*
 * Track trigger volume: when any collider enters it, finds the object at root path /Game and
 * passes the entering transform, this trigger's kind and its index to that object's
 * GameMaster.OnRaceTrigger.
 */
using UnityEngine;



// Used to check if a player has crossed the line in a race
public class RaceTrigger : MonoBehaviour
{
    public enum RaceTriggerType
    {
        e_CheckpointTrigger,
        e_RaceCompleteTrigger
    };

    public RaceTriggerType m_type;
    public int m_index = -1; // For checkpoint saving

    
    void OnTriggerEnter(Collider other)
    {
        Transform gamemaster = transform.Find("/Game");
        Transform tr = other.transform;
       

         
        if (gamemaster && tr)
        {
             GameMaster scr = gamemaster.GetComponent<GameMaster>();
             if (scr)
             {
                 scr.OnRaceTrigger(tr, m_type, m_index);
             }
        }
    }


 
}
