/*
 * Holds one damage stage: meshes paired by index with the filters that receive them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyvaTix;

[Serializable]
public class DamageLevel
{
    public List<Mesh> meshes = new List<Mesh>();
    public List<MeshFilter> meshFilters = new List<MeshFilter>();
}
