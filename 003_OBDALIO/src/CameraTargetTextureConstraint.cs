/*
 * Copies SourceCamera's target texture onto this camera every frame, clearing it when no source is
 * set.
 */
using OBDALIO;
using OBDALIO.Unity.SDK;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraTargetTextureConstraint : MonoBehaviour
{
    public Camera SourceCamera;

    private Camera _camera;
    
    private void Start()
    {
        _camera = GetComponent<Camera>();
    }

    private void Update()
    {
        _camera.targetTexture = SourceCamera ? SourceCamera.targetTexture : null;
    }
}
