using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// MeshObject is a helper class for storing your mesh and everything related
/// Set your object materials, combine meshes and combine colliders
/// </summary>
public class MeshObject
{
	private MeshFilter meshFilter;
	private MeshCollider meshCollider;
	private MeshRenderer meshRenderer;
	private List<CombineInstance> meshCombineInstances = new List<CombineInstance>();
	private List<CombineInstance> colliderCombineInstances = new List<CombineInstance>();
	
	public MeshObject()
	{}
	
	/// <summary>
	/// Initialize the specified gameObject, mainly all related components
	/// </summary>
	/// <param name='gameObject'>
	/// Game object where we create.
	/// </param>
	public void Initialize(GameObject gameObject)
	{
		// All three components must exist on the object.
		meshFilter = gameObject.GetComponent<MeshFilter>();
		meshCollider = gameObject.GetComponent<MeshCollider>();
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
		meshFilter.mesh = new Mesh();
		meshCollider.sharedMesh = new Mesh();		
	}
	
	/// <summary>
	/// Clear this instance, disable rendering and collider
	/// </summary>
	public void Clear()
	{
		meshRenderer.enabled = false;
		if (meshCollider != null)
			meshCollider.enabled = false;
	}
	/// <summary>
	/// Sets the material to the mesh renderer
	/// </summary>
	/// <param name='material'>
	/// Material.
	/// </param>
	public void SetMaterial(Material material)
	{
		meshRenderer.sharedMaterial = material;
	}
	/// <summary>
	/// Combines the sub meshes to create a bigger one
	/// Helps to save performance
	/// </summary>
	public void CombineMeshes()
	{
		// Destroy the previous merged mesh so each combine does not leave an unused mesh behind.
		Object.Destroy(meshFilter.sharedMesh);
		meshFilter.sharedMesh = null;
		meshFilter.sharedMesh = new Mesh();
		// All pieces merge into one submesh, so one material covers them, and each piece's
		// transform is applied.
		meshFilter.sharedMesh.CombineMeshes(meshCombineInstances.ToArray(), true, true);
		meshRenderer.enabled = true;	
		// The next combine uses only pieces added after this call.
		meshCombineInstances.Clear();
	}
	
	/// <summary>
	/// Updates the collider. Enables the collider of the object
	/// </summary>
	public void UpdateCollider()
	{
		// Clearing the mesh first makes the collider rebuild its collision data; assigning the
		// same mesh again would leave the old shape.
		meshCollider.sharedMesh = null;
		// The collider takes the merged render mesh here, not the pieces added with AddCollider.
		meshCollider.sharedMesh = meshFilter.sharedMesh;
		meshCollider.enabled = true;			
	}
	
	/// <summary>
	/// Combines the collider. Disables the collider and store the mesh for activation later
	/// Helps to save performance
	/// </summary>
	public void CombineCollider()
	{
		// After UpdateCollider the collider holds the render mesh, which must not be destroyed here.
		if (meshCollider.sharedMesh != meshFilter.sharedMesh)
			Object.Destroy(meshCollider.sharedMesh);
		meshCollider.sharedMesh = null;
		meshCollider.sharedMesh = new Mesh();
		meshCollider.sharedMesh.CombineMeshes(colliderCombineInstances.ToArray(), true, true);		
		// Stays off until RefreshCollider or UpdateCollider turns it on.
		meshCollider.enabled = false;
		colliderCombineInstances.Clear();
	}
	
	/// <summary>
	/// Refreshs the collider. Mainly used to activate the collider
	/// </summary>
	public void RefreshCollider()
	{
		meshCollider.enabled = true;
	}
	
	/// <summary>
	/// Add the specified CombineInstance to the chain
	/// </summary>
	/// <param name='c'>
	/// C CombineInstance.
	/// </param>
	public void Add(CombineInstance c)
	{
		meshCombineInstances.Add(c);
	}
	
	public void AddCollider(CombineInstance c)
	{
		colliderCombineInstances.Add(c);
	}
	
	/// <summary>
	/// Destroy the collider. Helps to save performance at entity items
	/// </summary>
	public void DisableCollider()
	{
		// Clear checks the collider for null because of this.
		Object.Destroy(meshCollider);
	}
}
