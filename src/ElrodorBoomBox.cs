/*
 * Toggles a boombox on every client: any caller triggers an RPC to everyone that stops the audio
 * if playing, otherwise raises game noise and starts it.
 */
using Unity.Netcode;
using UnityEngine;

namespace CyvaTix;

public class ElrodorBoomBox : NetworkBehaviour
{
    public AudioSource Boombox = null!;

    public void SetBoombox()
    {
        SetBoomboxRpc();
    }

    [Rpc(SendTo.Everyone, RequireOwnership = false)]
    public void SetBoomboxRpc()
    {
        if (Boombox.isPlaying)
        {
            Boombox.Stop();
        }
        else
        {
            // Each client toggles from its own isPlaying state.
            RoundManager.Instance.PlayAudibleNoise(transform.position, 10f, 0.5f, 0, false, 0);
            Boombox.Play();
        }
    }
}
