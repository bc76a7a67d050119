/*
 * Chooses a random mesh and material set on the server at spawn and broadcasts its index, so every
 * peer shows the same variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace CyvaTix
{
    [Serializable]
    public class MatMesh
    {
        public List<Material> mats;
        public Mesh mesh;
    }

    public class MeshVariantSync : NetworkBehaviour
    {
        public MeshRenderer renderer;
        public MeshFilter filter;
        public List<MatMesh> variants;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (!IsServer) return;

            // The upper bound is exclusive, so the index is always a valid position in variants.
            var index = UnityEngine.Random.Range(0, variants.Count);

            SyncRpc(index);
        }

        [Rpc(SendTo.Everyone)]
        public void SyncRpc(int variantIndex)
        {
            if (!NetworkManager.IsListening) return;
            // Applies the chosen variant's materials and mesh on each peer.
            renderer.SetMaterials(variants[variantIndex].mats);
            filter.mesh = variants[variantIndex].mesh;
        }
    }
}
