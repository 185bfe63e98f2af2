/*
 * Holds one visual theme's inspector-set data for sky, terrain, foliage, clutter, skyline, clouds
 * and critter accessories, and picks random accessory meshes from that data.
 */
using UnityEngine;

[System.Serializable]
public class Theme {
	[Header("Info")]
	public ThemeType type;
	public string name;
	public ThemeWeatherType weather;
	public bool bloom;
	public bool enabled;

	[Header("Colors")]
	public Color skyColor;
	public Color skylineColor;
	public Gradient cloudGradient;
	public Gradient hillGradient;
	public Gradient treeGradient;
	public Color[] grassColors;
	public Color flowerColor;
	public Color groundTopColor;
	public Color groundBottomColor;
	public float sunTemperature;
	public float sunIntensity;

	[Header("Hills")]
	public Vector2 hillA;
	public Vector2 hillB;
	public Vector2 hillC;
	public Vector2 hillD;

	public Vector2 hillE;
	public float hillScale;
	public int hillLayers;

	[Header("Trees")]
	public Mesh[] treeMeshes;
	public Vector2Int treeCount;
	public Vector2 treeScale;
	public float treeProbability;
	public int treeGap;
	public float treeBlend;

	[Header("Foliage")]
	public int grassCount;
	public Vector2 grassScale;
	public Vector2Int grassClusterSize;
	public Vector2Int grassClusterRadius;
	public Vector2 grassClusterStretch;
	public int flowerCount;
	public Vector2 flowerScale;
	public Vector2Int flowerClusterSize;
	public Vector2 flowerClusterRadius;
	public Vector2 flowerClusterStretch;

	[Header("Clutter")]
	public int clutterMax;
	public float clutterBase;
	public float clutterIncrement;
	public int clutterGap;
	public MeshInfo[] clutterMeshes;

	[Header("Skyline")]
	public Mesh skylineMesh;
	public Mesh skylineGlowMesh;

	[Header("Clouds")]
	public int cloudCount;
	public Vector2 cloudSpeed;
	public Vector2 cloudScale;
	public Vector2 cloudRange;

	[Header("Critters")]
	public Mesh[] critterHatMeshes;
	/// <summary>
	/// Slingshot.Reset reads this only as a gate: any value above zero means a hat mesh is always
	/// chosen.
	/// </summary>
	public float critterHatProbability;
	public Mesh[] critterScarfMeshes;
	public float critterScarfProbability;
	public Mesh[] critterBootMeshes;
	public float critterBootProbability;
	/// <summary>
	/// Goggles have no probability field, and Slingshot shows them in about half of the rounds.
	/// </summary>
	public Mesh[] critterGoggleMeshes;

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so each element has an equal chance of
	/// being picked; an empty array makes the indexing throw. The other three pickers work the same
	/// way.
	/// </summary>
	public Mesh CritterHatMesh() {
		return critterHatMeshes[UnityEngine.Random.Range(0, critterHatMeshes.Length)];
	}

	public Mesh CritterScarfMesh() {
		return critterScarfMeshes[UnityEngine.Random.Range(0, critterScarfMeshes.Length)];
	}

	public Mesh CritterBootMesh() {
		return critterBootMeshes[UnityEngine.Random.Range(0, critterBootMeshes.Length)];
	}

	public Mesh CritterGoggleMesh() {
		return critterGoggleMeshes[UnityEngine.Random.Range(0, critterGoggleMeshes.Length)];
	}
}

public enum ThemeType {
	Classic,
	Spring,
	Autumn,
	Winter,
	Night,
	City
}

public enum ThemeWeatherType {
	None,
	Flower,
	Rainy,
	Snowy
}
