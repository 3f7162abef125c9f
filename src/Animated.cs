using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays a 4x4 tile-sheet animation at 30 fps by moving the texture offset of a material shared by
/// every instance that started with the same material.
/// </summary>
public class Animated : MonoBehaviour
{
	private new Renderer renderer;
	
	private float uTime = 0;
	
	void Start()
	{
		renderer = GetComponent<Renderer>();
		int instanceID = renderer.sharedMaterial.GetInstanceID();
		
		// One copy per source material, so the shared asset is never modified and all users of it
		// animate in step.
		if (!dict.ContainsKey(instanceID))
		{	
			Material material = new Material(renderer.sharedMaterial);
			material.name += " (Copy)";
			dict.Add(instanceID, material);	
		}
		
		renderer.sharedMaterial = dict[instanceID];
	}
	
	static readonly Dictionary<Material, int> lastTick = new Dictionary<Material, int>();
	// Update is called once per frame
	void Update()
	{
		// The guard lets only the first instance of each shared material advance each frame; uTime is
		// per instance, so that instance's clock drives the material's offset.
		if (lastTick.TryGetValue(renderer.sharedMaterial, out var tick) && tick == Time.frameCount) return;
		lastTick[renderer.sharedMaterial] = Time.frameCount;
		
		uTime += Time.deltaTime;
		
		int totalFrames = Mathf.RoundToInt(uTime * framesPerSecond);
		totalFrames = totalFrames % (uvAnimationTileX * uvAnimationTileY);
		
		Vector2 size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
		
		int uIndex = totalFrames % uvAnimationTileX;
		int vIndex = totalFrames / uvAnimationTileX;

		// V runs bottom-up, so row 0 sits at the top: frame 5 gives u 1, v 1, offset (0.25, 0.5).
		Vector2 offset = new Vector2(uIndex * size.x, (1.0f - size.y) - vIndex * size.y);
			
		renderer.sharedMaterial.mainTextureOffset = offset;
		renderer.sharedMaterial.mainTextureScale = size;
	}

	private static readonly Dictionary<int, Material> dict = new Dictionary<int, Material>();
	
	const int uvAnimationTileX = 4;
	const int uvAnimationTileY = 4;
	const float framesPerSecond = 30.0f;	
}
