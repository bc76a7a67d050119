/*
 * Drives a holdable phone whose screen material cycles through pageMaterials. Activating the item
 * toggles it on or off, and the left/right input steps the page with wraparound. While on, the
 * screen slot shows the current page; while off it shows disabledMaterial. Equipping marks the
 * holder as using a Q/E item, and discarding clears that mark and turns the phone off. Running out
 * of battery also turns it off and makes an audible noise.
 */
using GameNetcodeStuff;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using static CyvaTix.Plugin;

namespace CyvaTix
{
    public class JayPhoneItem : GrabbableObject
    {
        #region Editor
        public Material[] pageMaterials;
        public Material disabledMaterial;
        public MeshRenderer mesh;
        public AudioClip swapArtClip, enableClip, disableClip;
        public AudioSource phoneAudioSource; 
        #endregion

        #region Private
        /// <summary>
        /// Slot in the renderer's materials array that holds the screen; the other slots are left
        /// as they are.
        /// </summary>
        private const int SCREEN_MATERIAL_INDEX = 0;
        /// <summary>
        /// Kept from EquipItem so DiscardItem clears the Q/E flag on the same player.
        /// </summary>
        private PlayerControllerB lastHeldBy;

        private int currentIndex = 0;
        private bool isEnabled = false; 
        #endregion

        public override void EquipItem()
        {
            base.EquipItem();
            lastHeldBy = playerHeldBy;
            lastHeldBy.equippedUsableItemQE = true;
        }
        public override void DiscardItem()
        {
            base.DiscardItem();
            lastHeldBy.equippedUsableItemQE = false;
            SetState(false);
            isBeingUsed = false;
        }
        public override void UseUpBatteries()
        {
            base.UseUpBatteries();
            SetState(false);
            // The noise is reported as 7 units in range at 0.4 loudness.
            RoundManager.Instance.PlayAudibleNoise(transform.position, noiseRange: 7f, noiseLoudness: 0.4f, timesPlayedInOneSpot: 0, isInElevator && StartOfRound.Instance.hangarDoorsClosed); // Audible noise
        }
        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            SetState(!isEnabled);
        }

        public void SetPage(int index)
        {
            // Out-of-range indices are ignored and the current page stays the same.
            if (index < 0 || index >= pageMaterials.Length) return;

            currentIndex = index;

            // While the phone is off only the index is stored; SetState shows that page when the
            // phone is turned on.
            if (isEnabled)
            {
                // Renderer.materials hands back a copy of the array, so the slot is changed on a
                // copy and the whole array is assigned back.
                var list = new List<Material>(mesh.materials);
                list[SCREEN_MATERIAL_INDEX] = pageMaterials[currentIndex];
                mesh.materials = list.ToArray();

                // Play swap sound
                phoneAudioSource.PlayOneShot(swapArtClip);
            }
        }
        public void SetState(bool enabled)
        {
            isEnabled = enabled;

            var list = new List<Material>(mesh.materials);
            list[SCREEN_MATERIAL_INDEX] = isEnabled ? pageMaterials[currentIndex] : disabledMaterial;
            mesh.materials = list.ToArray();

            // Plays its clip on every call, so turning off a phone that is already off still plays
            // the disable sound.
            phoneAudioSource.PlayOneShot(isEnabled ? enableClip : disableClip); // Play state sound
        }

        public override void ItemInteractLeftRight(bool right)
        {
            base.ItemInteractLeftRight(right);

            // isBeingUsed follows whether the phone is on.
            if(!isEnabled)
                isBeingUsed = false;
            else isBeingUsed = true;


            // With 3 pages, going left from 0 gives -1, which wraps to 2; going right from 2 gives
            // 3, which wraps to 0.
            int newIndex = currentIndex + (right ? 1 : -1);

            if (newIndex < 0)
                newIndex = pageMaterials.Length - 1;
            else if (newIndex >= pageMaterials.Length)
                newIndex = 0;

            SetPage(newIndex);
        }
    }
}
