/*
 * Each frame, and in edit mode too, sends a material up to 32 sphere positions and scaled radii,
 * along with a plane's position and normal. A shader can then draw those spheres against the
 * plane.
 */
using UnityEngine;

[ExecuteAlways]
public class PlaneCircleProjector : MonoBehaviour
{
    public SphereCollider[] targets;
    public Transform planeTransform;
    public float DistanceMultiplier = 2.0f;
    public float RadiusMultiplier = 2.0f;
    public Material material;

    void Start()
    {
        if (!planeTransform)
        {
            planeTransform = transform;
        }
        if (!material)
        {
            var renderer = GetComponent<Renderer>();
            if (renderer)
            {
                // In Unity, reading renderer.material gives this renderer its own material
                // instance, so later property writes leave the shared asset alone.
                material = renderer.material;
                renderer.material = material;
            }
        }
    }

    void Update()
    {
        if (!material || targets == null)
        {
            return;
        }

        var targetCount = 0;
        // There are always 32 slots. Unused or null slots keep a zero position and zero radius.
        var pos = new Vector4[32];
        var rad = new float[32];
        // _Count counts null entries as well. With three targets where one is null, _Count is 3;
        // with 40 targets it is capped at 32.
        for (var i = 0; i < Mathf.Min(targets.Length, 32); i++)
        {
            targetCount++;
            if (targets[i] == null)
            {
                continue;
            }
            pos[i] = targets[i].transform.position;
            // The radius uses only the x axis of the world scale. Radius 0.5 at lossyScale 0.2
            // gives 0.1.
            rad[i] = targets[i].radius * targets[i].transform.lossyScale.x;
        }
        
        material.SetInt("_Count", targetCount);
        material.SetFloat("_DistanceMultiplier", DistanceMultiplier);
        material.SetFloat("_RadiusMultiplier", RadiusMultiplier);
        material.SetVectorArray("_colliderPositions", pos);
        material.SetFloatArray("_colliderRadius", rad);
        material.SetVector("_PlanePos", planeTransform.position);
        material.SetVector("_PlaneNormal", planeTransform.up);
    }
}
