/*
 * Keeps a car in step across the network. The peer that owns the car's view sends its position,
 * rotation and velocity to the others each physics step; on the other peers the RPC puts the car
 * there. Nothing happens offline or while the view is unassigned.
 */
using UnityEngine;

public class VehicleControlNetwork : MonoBehaviour
{
    void FixedUpdate()
    {
        if (Network.peerType == NetworkPeerType.Disconnected || networkView.viewID == NetworkViewID.unassigned)
            return;
        if (networkView.isMine)
            networkView.RPC("SetCarState", RPCMode.Others, transform.position, transform.rotation, rigidbody.velocity);
    }

    [RPC]
    void SetCarState(Vector3 position_in, Quaternion rotation_in, Vector3 velocity_in)
    {
        transform.position = position_in;
        transform.rotation = rotation_in;
        rigidbody.velocity = velocity_in;
    }
}
