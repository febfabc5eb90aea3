/*
 * Drifts a quad material's _Scale, _OffsetX and _OffsetY through a few random keyframes that
 * Generate draws once from the channel stream. Update picks a 0 to 1 position, either across the
 * whole scene when sync is set or across the current word slot otherwise. It then blends
 * neighbouring keyframes with SceneThing.InterpolateArray.
 */
using UnityEngine;
using System.Collections.Generic;

public class ST_CycleQuad : SceneThing {
    public MeshRenderer quadMeshRenderer;

    List<Vector2> offsets = new List<Vector2>();
    List<float> scales = new List<float>();

    Vector2 initialOffset;

    bool sync;

    public override void Generate() {
        offsets.Clear();
        scales.Clear();
        sync = channelRandom.NextDouble() < 0.5;
        initialOffset.x = channelRandom.NextFloat();
        initialOffset.y = channelRandom.NextFloat();

        float initialScale = channelRandom.Range(-0.05f, 0.05f);

        // Next(1, 3) gives 1 or 2, and the loop counts down to 0, so it adds 2 or 3 scales. Each
        // scale lies within ±0.025 of one shared base value.
        for (int i = channelRandom.Next(1, 3); i > -1; i--) {
            scales.Add(initialScale + channelRandom.Range(-0.025f, 0.025f));
        }

        // Offsets cluster the same way, within ±0.05 of a random base point.
        for (int i = channelRandom.Next(1, 3); i > -1; i--) {
            Vector2 newOffset = Vector2.zero;
            newOffset.x = initialOffset.x + channelRandom.Range(-0.05f, 0.05f);
            newOffset.y = initialOffset.y + channelRandom.Range(-0.05f, 0.05f);
            offsets.Add(newOffset);
        }

        isGenerated = true;
    }

    /// <summary>
    /// The keyframes stay as generated. Nothing needs rewinding because the sample position comes
    /// from the scene.
    /// </summary>
    public override void Reset() {

    }

	void Update () {
        if (!televisionChannel.paused) {
            float pos = sync ? televisionScene.scenePositionNormalized : televisionScene.wordTimeNormalized;
            quadMeshRenderer.material.SetFloat("_Scale", InterpolateArray(ref scales, pos));

            Vector2 offs = InterpolateArray(ref offsets, pos);

            quadMeshRenderer.material.SetFloat("_OffsetX", offs.x);
            quadMeshRenderer.material.SetFloat("_OffsetY", offs.y);

        }
    }
}
