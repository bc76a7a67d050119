/*
 * Holds a static handle to the last awakened instance and relays tree breaks. The RPC runs on
 * every client, but the sender skips it because it already broke the tree locally.
 */
using Unity.Netcode;
using UnityEngine;

namespace CyvaTix;

public class ElrodorNetwork : NetworkBehaviour
{
    public static ElrodorNetwork Instance = null!;

    private void Awake()
    {
        Instance = this;
    }
    
    [Rpc(SendTo.Everyone, RequireOwnership = false)]
    public void BreakSpecialTreeRpc(int breakTreePrefab, Vector3 pos, int playerWhoSent)
    {
        // This compares the local player id with the sender's id.
        if ((int)GameNetworkManager.Instance.localPlayerController.playerClientId != playerWhoSent)
        {
            RoundManager.Instance.DestroySpecialTreeAtPosition(breakTreePrefab, pos);
        }
    }
}
