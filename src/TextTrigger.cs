/*
 * A room trigger that fires once, when entered outside room generation. It enables the room's text
 * camera and asks TextEffectManager for brushes seeded by its position. Update waits until those
 * brushes return, then lowers the room's count of active triggers, turning the camera off at zero.
 */
using UnityEngine;
using SharpNeatLib.Maths;

public class TextTrigger : MonoBehaviour
{
	Room room;
	public Vector3 position;
	Collider triggerCollider;
	bool activated;
	public int seed;
	public int activeBrushes;
	
	
	public void Initialize(Room r)
	{
		room = r;
		triggerCollider = GetComponent<Collider>();
		triggerCollider.enabled = false;
	}  
	void Start()
	{
		enabled = false;
	}
	void OnTriggerEnter()
	{
		if(!activated && !RoomGenerator.isGenerating)
		{
			room.activeTriggers++;
			room.textCamera.enabled = true;
			room.textCamera.clearFlags = CameraClearFlags.Depth;
			activated = true;
			enabled = true;
			
			TextEffectManager.DoTextEffect(this);
		}
	}
	void Update()
	{
		if(activeBrushes == 0)
		{
			room.activeTriggers--;
			if(room.activeTriggers == 0)
			{
				room.textCamera.enabled = false;
			}

			enabled = false;

		}
	}
	public void PlaceTrigger(Vector3 pos)
	{
		// The seed comes from the product of the scaled coordinates wrapped into [0,1), so one
		// position always repeats the same effect.
		seed = (int) Mathf.Lerp(int.MinValue, int.MaxValue, Mathf.Repeat(pos.x * 0.114f * (pos.y * 0.271f) * (pos.z * 0.2345f), 1));
		position = pos;
		activated = false;
		transform.position = pos;
		triggerCollider.enabled = true;
	}
	public void Disable()
	{
		triggerCollider.enabled = false;
	}
}
