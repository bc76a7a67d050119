/*
 * Puts a cap model on the holder's head when the cap item is pocketed, but only if no other cap in
 * their item slots already shows one. The spawned model is hidden for the local player, and it is
 * destroyed when the cap is equipped again or dropped.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace CyvaTix
{
    public class MaxplaierCapItem : GrabbableObject
    {
        public GameObject CapHeadModel;

        private GameObject activeCapModel;

        public override void PocketItem()
        {
            base.PocketItem();
            // Counts the caps in the holder's slots that already have a head model, including this
            // item.
            var counter = 0;
            foreach (var item in playerHeldBy.ItemSlots)
            {
                if(item is MaxplaierCapItem)
                {
                    MaxplaierCapItem capItem = (MaxplaierCapItem)item;

                    if (capItem.activeCapModel != null)
                    {
                        counter += 1;
                    }
                }
            }

            // Spawn while counter 0
            if (counter == 0)
            {
                // The model is parented to the HeadPoint child of the head costume container's
                // parent, and its local transform is then reset so it sits exactly on that anchor.
                activeCapModel = Instantiate(CapHeadModel, playerHeldBy.headCostumeContainer.parent.Find("HeadPoint"));

                if (activeCapModel != null)
                {
                    // Hide from local player
                    if (playerHeldBy == GameNetworkManager.Instance.localPlayerController)
                    {
                        // Hidden from the wearer's own view while other players still see it.
                        activeCapModel.SetActive(false);
                    }

                    activeCapModel.transform.localPosition = Vector3.zero;
                    activeCapModel.transform.localRotation = Quaternion.identity;
                    activeCapModel.transform.localScale = Vector3.one;
                }
            }
        }

        public override void EquipItem()
        {
            base.EquipItem();

            if (activeCapModel != null)
            {
                Destroy(activeCapModel);
            }
        }

        public override void DiscardItem()
        {
            base.DiscardItem();
            if (activeCapModel != null)
            {
                Destroy(activeCapModel);
            }
        }
    }
}
