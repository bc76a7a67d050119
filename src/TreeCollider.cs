/*
 * Lets a vehicle break a tree by driving into its trigger faster than 5, heading within 80 degrees
 * of the tree. It then destroys and relays the tree and makes the car react.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace CyvaTix;

public class TreeCollider : MonoBehaviour
{
    public int breakTreePrefab;
    
    void OnTriggerEnter(Collider other)
    {
        VehicleController vehicle = other.GetComponent<VehicleController>();
        if (vehicle == null)
            return;
        // The owner check means only one client starts the break and its relay.
        if(!vehicle.IsOwner)
            return;
        if (vehicle.averageVelocity.magnitude > 5f && Vector3.Angle(vehicle.averageVelocity, transform.position - vehicle.mainRigidbody.position) < 80)
        {
            RoundManager.Instance.DestroySpecialTreeOnLocalClient(breakTreePrefab, transform.position);
            vehicle.CarReactToObstacle(vehicle.mainRigidbody.position - transform.position, transform.position, Vector3.zero, CarObstacleType.TreeBranch, 1f, null, false);
        }
    }
}
