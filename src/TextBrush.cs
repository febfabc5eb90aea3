/*
 * A pooled brush that moves across the floor to draw one text-effect stroke for a TextTrigger.
 * Initialize caches the renderer and its material and hides the brush. Generate places it near the
 * trigger, picks a direction, a turning chance, a life span and shader values, and then enables
 * Update. Update moves the brush each frame and, once its life runs out, returns it to
 * TextEffectManager's pool and lowers the trigger's count of active brushes.
 */
using UnityEngine;

public class TextBrush : MonoBehaviour
{
	MeshRenderer meshRenderer;
	float life;
	float currentLife;
	float straightness;
	Vector3 direction;
	Vector3 currentPosition;
	Material material;
	
	TextTrigger textTrigger;

	public void Initialize()
	{
		enabled = false;
		meshRenderer = GetComponent<MeshRenderer>();
		// Reading MeshRenderer.material gives this renderer its own material instance, so each
		// brush's shader values stay separate.
		material = meshRenderer.material;
		meshRenderer.enabled = false;
	}
	public void Generate(TextTrigger t)
	{	

		meshRenderer.enabled = true;
		textTrigger = t;
		currentPosition = textTrigger.position + new Vector3(TextEffectManager.RandomRange(-5, 5), (TextEffectManager.yOffset) * 0.1f, TextEffectManager.RandomRange(-5, 5));
		// Height depends only on the brush's index in its batch: yOffset 3 gives y 0.3, whatever
		// the trigger's height.
		currentPosition.y = (TextEffectManager.yOffset) * 0.1f;
		straightness = TextEffectManager.RandomRange(0.01f, 0.05f );
		life =  TextEffectManager.RandomRange(1f, 4f);
		currentLife = 0;
		direction = TextEffectManager.Direction() * TextEffectManager.RandomRange(0.05f, 0.25f);


		material.SetColor("_Color1", RoomGenerator.instance.RandomColor());
		material.SetColor("_Color2", RoomGenerator.instance.RandomColor());
		material.SetVector("_Position", currentPosition);
		material.SetFloat("_Scale", TextEffectManager.RandomRange(0.5f, 10f));
		material.SetFloat("_Life", life);

		enabled = true;
	}
	void Update()
	{
		// Each frame the brush turns with this chance (0.01 to 0.05), so a larger value means more
		// turns.
		if(TextEffectManager.NextFloat() < straightness)
		{
			direction = TextEffectManager.Direction() * TextEffectManager.RandomRange(0.05f, 0.3f);
		}
		// The step is per frame and not scaled by deltaTime.
		currentPosition += direction;
		transform.position = currentPosition;
		currentLife += Time.deltaTime;
		if(currentLife > life) ReturnToPool();
	}
	void ReturnToPool()
	{
		// The trigger waits for this count to reach zero before it finishes.
		textTrigger.activeBrushes--;
		textTrigger = null;
		
		meshRenderer.enabled = false;
		enabled = false;
		TextEffectManager.instance.ReturnBrush(this);
	}


	Color RandomColor()
	{
		ColorHSL c = Color.black;
		c.h = TextEffectManager.NextFloat();
		c.s = Mathf.Lerp(0.5f, 1, TextEffectManager.NextFloat());
		c.l = TextEffectManager.NextFloat();
		return c;
	}
}
