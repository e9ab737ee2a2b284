/*
 * A MonoBehaviour whose Start and Update bodies are empty, so Unity's calls to them do nothing.
 */
using System;
using ALine;
using OBDALIO.GRPC.CVS;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using Google.Protobuf.WellKnownTypes;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using Extensions = OBDALIO.Unity.SDK.Extensions;
using Matrix4x4 = UnityEngine.Matrix4x4;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class TrackedCameraController : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
