/*
 * Caches the renderer's material instance on Start, then disables itself, stopping Update calls.
 */
using UnityEngine;

public class ArtBrush : MonoBehaviour {
    public MeshRenderer meshRenderer;
    public Material material;
    void Start() {
        meshRenderer = GetComponent<MeshRenderer>();
        material = meshRenderer.material;
        enabled = false;
    }
	
    void Update() {
		
    }
}
