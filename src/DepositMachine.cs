/*
 * Runs a networked deposit box that takes the DepositableItem a player is holding, pays its
 * depositAmount into the terminal's credits and counts stored items up to maxCapacity.
 * DepositCurrentItem runs on the interacting peer and either broadcasts GetRewardRpc and despawns
 * the item, or broadcasts EmptyNotifyRpc when the box is full. Only the server writes the
 * replicated capacity, which it loads from the current save file at spawn and saves under the same
 * key while the ship is in ship phase. When capacity reaches the limit the empty trigger is
 * enabled, and EmptyDepositRpc then spawns a bag, zeroes the count and plays the hatch animation.
 * Monitor messages are revealed one character at a time by a coroutine that each DisplayText call
 * restarts.
 */
using GameNetcodeStuff;
using System;
using System.Collections;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using static UnityEngine.UI.GridLayoutGroup;

namespace CyvaTix
{
    public class DepositMachine : NetworkBehaviour
    {
        public int maxCapacity = 10;
        public NetworkVariable<int> capacity = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        [TextArea]
        public string[] possibleSentences = new[]
        {
            "You're a true ecologist\n\nyour deposit: $[AMOUNT]",
            "Keep the company clean\n\nyour deposit: $[AMOUNT]",
            "We appreciate you following the rules\n\nyour deposit: $[AMOUNT]",
            "Thank you for depositing\n\nyour deposit: $[AMOUNT]",
            "Your work is looked upon\n\nyour deposit: $[AMOUNT]",
            "What an accomplishment\n\nyour deposit: $[AMOUNT]",
            "Keep up the pace\n\nyour deposit: $[AMOUNT]",
            "Sincerely thank you\n\nyour deposit: $[AMOUNT]",
            "You're the greatest asset\n\nyour deposit: $[AMOUNT]",
            "We reward your commitment\n\nyour deposit: $[AMOUNT]",
            "Must keep the ship tidy\n\nyour deposit: $[AMOUNT]",
            "Baboon Hawks are thankful\n\nyour deposit: $[AMOUNT]",
            "Your job is valued\n\nyour deposit: $[AMOUNT]",
            "Please pick up the trash\n\nyour deposit: $[AMOUNT]",
        };

        /// <summary>
        /// Item whose spawnPrefab is spawned as the bag when the box is emptied; it is read from
        /// Plugin.trash when the component is constructed.
        /// </summary>
        private Item emptyBag = Plugin.trash;

        /// <summary>
        /// Set in Awake, so with several machines the last one to wake is the one referenced here.
        /// </summary>
        public static DepositMachine Instance;
        public TMP_Text monitorText;
        public AudioSource audioSource;

        public Animator animator;
        public PlaceableShipObject shipObj;

        public AudioClip[] clips;

        public InteractTrigger emptyTrigger;
        public Transform bagSpawnPos;

        private Coroutine textDisplay, disableTrigger;
        private Terminal terminal;

        private void Awake()
        {
            // GetRewardRpc returns early while this is null, so without a Terminal in the scene no
            // credits, text or sound are given.
            terminal = FindObjectOfType<Terminal>();
            Instance = this;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            capacity.OnValueChanged += OnCapacityChanged;

            // Load data about items in the deposit box
            // Do it if box is ingame
            if (ES3.KeyExists("DepositMachineCapacity", GameNetworkManager.Instance.currentSaveFileName) && IsServer)
            {
                // Guarded by IsServer because clients cannot write this variable; they receive the
                // loaded value through replication.
                capacity.Value = ES3.Load<int>("DepositMachineCapacity", GameNetworkManager.Instance.currentSaveFileName);
            }
        }

        public void OnCapacityChanged(int prevValue, int newValue)
        {
            // Compares with >= so a loaded count already at or above maxCapacity also makes the
            // hatch usable.
            if(newValue >= maxCapacity && emptyTrigger != null)
            {
                emptyTrigger.interactable = true;
            }
        }

        public void EmptyDeposit(PlayerControllerB player)
        {
            EmptyDepositRpc(player.playerClientId);
        }

        [Rpc(SendTo.Everyone, RequireOwnership = false)]
        public void EmptyDepositRpc(ulong clientId)
        {
            // Skips the whole handler when the network session is no longer running.
            if(!NetworkManager.IsListening) return;

            var player = StartOfRound.Instance.allPlayerScripts.FirstOrDefault(plr => plr.playerClientId == clientId);
                
            if(
                player == null || 
                animator == null || 
                emptyTrigger == null ||
                emptyBag == null ||
                bagSpawnPos == null) return;

            // No use for it anymore
            emptyTrigger.interactable = false;

            // Small delay for the animation
            if(disableTrigger != null) StopCoroutine(disableTrigger);
            // Stopping the earlier coroutine first keeps an older one from re-enabling the
            // collider partway through the new half-second window.
            disableTrigger = StartCoroutine(disablePlaceableTrigger(0.5f));

            // Play sound
            if(audioSource != null && clips != null)
            {
                audioSource.PlayOneShot(clips[1]);
            }

            // Notify player
            DisplayText($"Thank you <color=#0DA2FF>{player.playerUsername}</color> for emptying the Company Depositor", 9f);

            // Spawn emptyBag and reset capacity
            if (IsServer)
            {
                // Only the server instantiates and spawns the bag, so each empty yields one
                // networked bag; parenting it to the elevator transform makes it move with the
                // ship.
                var bag = Instantiate(emptyBag.spawnPrefab, bagSpawnPos.position, Quaternion.identity, StartOfRound.Instance.elevatorTransform);
                bag.GetComponent<NetworkObject>().Spawn();
                capacity.Value = 0;

                // Saving is limited to ship phase, so a change made outside it is not written and
                // only the replicated value holds it.
                if (StartOfRound.Instance.inShipPhase) ES3.Save("DepositMachineCapacity", capacity.Value, GameNetworkManager.Instance.currentSaveFileName);
            }

            // Open small hatch afterwards
            StartCoroutine(openHatchWithDelay(4f));
        }

        private IEnumerator openHatchWithDelay(float time)
        {
            if (animator == null) yield break;

            animator.SetBool("OpenHatch", true);

            yield return new WaitForSeconds(time);
            animator.SetBool("OpenHatch", false);
        }
        /// <summary>
        /// Switches off the collider used to grab the placed ship object for the given time, so
        /// using the hatch does not also pick up the machine.
        /// </summary>
        private IEnumerator disablePlaceableTrigger(float time)
        {
            // We want to disable object from toggling
            if(shipObj != null) shipObj.placeObjectCollider.enabled = false;

            yield return new WaitForSeconds(time);

            if (shipObj != null) shipObj.placeObjectCollider.enabled = true;
        }

        public void DepositCurrentItem(PlayerControllerB player)
        {
            GrabbableObject item = player.currentlyHeldObjectServer;

            // Anything other than a DepositableItem, including an empty hand, only shows the tip
            // to the local player.
            if (item != null && item is DepositableItem)
            {
                var depositItem = (DepositableItem)item;

                // Reads the replicated count locally; the increment itself happens later on the
                // server inside GetRewardRpc.
                if(capacity.Value < maxCapacity)
                {
                    // Get more info for depositing
                    int index = UnityEngine.Random.Range(0, possibleSentences.Length);

                    // RPC process
                    GetRewardRpc(depositItem.depositAmount, index);

                    // The item is despawned right after the reward RPC is sent, so it cannot be
                    // deposited twice.
                    depositItem.playerHeldBy.DespawnHeldObject();
                }    
                else
                {
                    EmptyNotifyRpc();
                }
            }
            else
            {
                HUDManager.Instance.DisplayTip("Company Deposit", "Please insert depositable item", true, false, "LC_Tip1");
            }
        }

        private IEnumerator displayTextAfterDelay(float time, int characters)
        {
            if(monitorText == null) yield break;

            // Runs until the count passes the string length, e.g. a 40-character string takes 41
            // steps of 0.05 s, about 2.05 s; the length includes rich-text tag characters.
            while (monitorText.maxVisibleCharacters <= characters)
            {
                yield return new WaitForSeconds(time);
                monitorText.maxVisibleCharacters++;
            }
        }

        public void DisplayText(string text, float fontSize = 6)
        {
            if (monitorText == null) return;

            monitorText.fontSize = fontSize;
            monitorText.text = text;
            // Starting from zero hides the new text until the reveal coroutine uncovers it.
            monitorText.maxVisibleCharacters = 0;
            if (textDisplay != null) StopCoroutine(textDisplay);
            textDisplay = StartCoroutine(displayTextAfterDelay(0.05f, text.Length));
        }

        [Rpc(SendTo.Everyone, RequireOwnership = false)]
        public void EmptyNotifyRpc()
        {
            if(!NetworkManager.IsListening) return;
            DisplayText("<color=#880808>Depositor is full.</color>\n\nPlease empty using the <color=#50BD15>HATCH</color> located on your right");

            // Play sound
            if (audioSource != null && clips != null)
            {
                audioSource.PlayOneShot(clips[1]);
            }
        }

        [Rpc(SendTo.Everyone, RequireOwnership = false)]
        public void GetRewardRpc(int kaucja, int index)
        {
            if (!NetworkManager.IsListening) return;
            if (terminal == null) return;

            // Only the server changes capacity; other peers get the new value through the
            // NetworkVariable and its OnValueChanged callback.
            if (IsServer)
            {
                // Save data
                capacity.Value += 1;

                if (StartOfRound.Instance.inShipPhase) ES3.Save("DepositMachineCapacity", capacity.Value, GameNetworkManager.Instance.currentSaveFileName);
            }

            // The [AMOUNT] placeholder in the chosen sentence is replaced with the paid amount, so
            // 5 gives "your deposit: $5".
            DisplayText(possibleSentences[index].Replace("[AMOUNT]", kaucja.ToString()));
            // Runs on every peer, each adding the amount to its own Terminal's groupCredits.
            terminal.groupCredits += kaucja;

            // Play sound
            if (audioSource != null && clips != null)
            {
                audioSource.PlayOneShot(clips[0]);
            }
        }
    }
}
