/*
 * A serializable record pairing a mesh with size, classification, depth and flag values.
 */
using System;
using UnityEngine;

[Serializable]
public class MeshInfo {
    public Mesh mesh;
    public int size;
    public int classification;
    public float minimum;
    public float depth;
    public bool unique;
}
