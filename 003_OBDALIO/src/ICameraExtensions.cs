/*
 * Helpers that derive an id string and projection values from a camera.
 */
using UnityEngine;

public static class ICameraExtensions
{
    public static string GetUniqueId(this ICamera camera) =>
        camera != null ? camera.Id + "@" + camera.Endpoint : "";

    public static float CalculateVerticalFOV(this ICamera camera, float aspectRatio)
    {
        float fovHorizontalRad = camera.HorizontalFOV * Mathf.Deg2Rad;
        // For example, 77° horizontal at aspect 16/9 gives 2·atan(tan 38.5° / 1.778), about 48.2°
        // vertical.
        return 2.0f * Mathf.Atan(Mathf.Tan(fovHorizontalRad / 2) / aspectRatio) * Mathf.Rad2Deg;
    }

    public static Vector2 GetPrincipalPoint(this ICamera camera) =>
        new Vector2(camera.Intrinsic[0, 2], camera.Intrinsic[1, 2]);
}
