/*
 * Round-trips persistent objects through one shared RTSLTypeModel. RoundTrip writes a value to a
 * memory stream, rewinds it and reads it back as a given type, either into a given target object
 * or into one the model makes. The facts check that fields that were set come back, that fields
 * left null stay null, and that an object read under a base type or base target comes back as its
 * derived type. A theory feeds value and target pairs through the same path and compares every
 * public field recursively with SameFields. Reading an empty stream must give a new object of the
 * requested type with default fields.
 */
using System;
using System.IO;
using System.Reflection;
using Battlehub.RTTerrain.Battlehub.SL2;
using TMPro.Battlehub.SL2;
using UnityEngine.Battlehub.SL2;
using UnityEngine.Events.Battlehub.SL2;
using UnityEngine.UI.Battlehub.SL2;
using Xunit;

public class MetaTypeModelTests
{
    /// <summary>
    /// Static, so every test serializes and deserializes with the same model instance.
    /// </summary>
    static readonly RTSLTypeModel Model = new RTSLTypeModel();

    static object RoundTrip(object value, object target, Type type)
    {
        var stream = new MemoryStream();
        Model.Serialize(stream, value);
        // Serialize leaves the position after the written bytes; rewinding lets the read start at
        // the first byte.
        stream.Position = 0;
        // target is the object to read into, or null to have the model make one; type is the type
        // the bytes are read as, which may be a base of the written type.
        return Model.Deserialize(stream, target, type);
    }

    static PersistentColor<T> Color<T>(float r, float g, float b, float a)
    {
        return new PersistentColor<T> { r = r, g = g, b = b, a = a };
    }

    static void SameColor<T>(PersistentColor<T> expected, PersistentColor<T> actual)
    {
        // The four channels are compared as arrays so that a mismatch shows all of them; equality
        // is exact, so each float must round-trip bit for bit.
        Assert.Equal(new[] { expected.r, expected.g, expected.b, expected.a }, new[] { actual.r, actual.g, actual.b, actual.a });
    }

    [Fact]
    public void ColorBlockRoundTripsItsColors()
    {
        // Only two of the block's colors are set, and the others stay null.
        var block = new PersistentColorBlock<Guid>
        {
            normalColor = Color<Guid>(1f, 0.5f, 0.25f, 1f),
            disabledColor = Color<Guid>(0.2f, 0.2f, 0.2f, 0.5f),
            colorMultiplier = 1.5f,
            fadeDuration = 0.1f,
        };

        var read = (PersistentColorBlock<Guid>)RoundTrip(block, null, typeof(PersistentColorBlock<Guid>));

        SameColor(block.normalColor, read.normalColor);
        SameColor(block.disabledColor, read.disabledColor);
        // pressedColor was left null and must come back null, not as a zero color.
        Assert.Null(read.pressedColor);
        Assert.Equal(1.5f, read.colorMultiplier);
        Assert.Equal(0.1f, read.fadeDuration);
    }

    [Fact]
    public void EngineColorBlockRoundTripsThroughItsSurrogate()
    {
        // The engine's own ColorBlock, not a Persistent type, is handed to the model directly and
        // must come back with its set colors and multiplier.
        var block = new UnityEngine.UI.ColorBlock
        {
            normalColor = new UnityEngine.Color(0.1f, 0.2f, 0.3f, 1f),
            selectedColor = new UnityEngine.Color(1f, 1f, 0f, 1f),
            colorMultiplier = 2f,
        };

        var read = (UnityEngine.UI.ColorBlock)RoundTrip(block, null, typeof(UnityEngine.UI.ColorBlock));

        Assert.Equal(block.normalColor, read.normalColor);
        Assert.Equal(block.selectedColor, read.selectedColor);
        Assert.Equal(2f, read.colorMultiplier);
    }

    [Fact]
    public void RectTransformRoundTripsItsVectors()
    {
        var rect = new PersistentRectTransform<Guid>
        {
            anchorMin = new PersistentVector2<Guid> { x = 0.25f, y = 0.75f },
            pivot = new PersistentVector2<Guid> { x = 0.5f, y = 0.5f },
            anchoredPosition3D = new PersistentVector3<Guid> { x = 1f, y = -2f, z = 3f },
        };

        // Here a fresh target is passed, so the read fills that object instead of one the model
        // makes.
        var read = (PersistentRectTransform<Guid>)RoundTrip(rect, new PersistentRectTransform<Guid>(), typeof(PersistentRectTransform<Guid>));

        Assert.Equal((0.25f, 0.75f), (read.anchorMin.x, read.anchorMin.y));
        Assert.Equal((0.5f, 0.5f), (read.pivot.x, read.pivot.y));
        Assert.Equal((1f, -2f, 3f), (read.anchoredPosition3D.x, read.anchoredPosition3D.y, read.anchoredPosition3D.z));
        // sizeDelta was never set and must still be null after reading.
        Assert.Null(read.sizeDelta);
    }

    [Fact]
    public void ButtonRoundTripsItsClickEvent()
    {
        var button = new PersistentButton<Guid> { onClick = new PersistentButtonNestedButtonClickedEvent<Guid>() };

        var read = (PersistentButton<Guid>)RoundTrip(button, new PersistentButton<Guid>(), typeof(PersistentButton<Guid>));

        // onClick must come back as the nested click event type, not just as a non-null field.
        Assert.IsType<PersistentButtonNestedButtonClickedEvent<Guid>>(read.onClick);
    }

    [Fact]
    public void MeshRendererIsWrittenAsRendererAndReadBackAsMeshRenderer()
    {
        var material = Guid.NewGuid();
        var streams = Guid.NewGuid();
        var renderer = new PersistentMeshRenderer<Guid>
        {
            enabled = true,
            sortingOrder = 3,
            sortingLayerName = "UI",
            shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided,
            sharedMaterials = new[] { material, Guid.Empty },
            lightmapScaleOffset = new PersistentVector4<Guid> { x = 1f, y = 1f, z = 0.5f, w = 0f },
            additionalVertexStreams = streams,
        };

        // The object is written as a mesh renderer but read with PersistentRenderer as both target
        // and type.
        var read = RoundTrip(renderer, new PersistentRenderer<Guid>(), typeof(PersistentRenderer<Guid>));

        // The result must be the derived type, carrying its own additionalVertexStreams as well as
        // the inherited renderer fields checked below.
        var mesh = Assert.IsType<PersistentMeshRenderer<Guid>>(read);
        Assert.Equal(streams, mesh.additionalVertexStreams);
        Assert.True(mesh.enabled);
        Assert.Equal(3, mesh.sortingOrder);
        Assert.Equal("UI", mesh.sortingLayerName);
        Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.TwoSided, mesh.shadowCastingMode);
        // Guid.Empty must keep its slot, so the array comes back with length 2 in the same order.
        Assert.Equal(new[] { material, Guid.Empty }, mesh.sharedMaterials);
        Assert.Equal((1f, 1f, 0.5f, 0f), (mesh.lightmapScaleOffset.x, mesh.lightmapScaleOffset.y, mesh.lightmapScaleOffset.z, mesh.lightmapScaleOffset.w));
    }

    [Fact]
    public void ClickEventComesBackThroughTheEventBaseKey()
    {
        // With no target and only the base event type, the written bytes alone must bring back the
        // nested click event class.
        var read = RoundTrip(new PersistentButtonNestedButtonClickedEvent<Guid>(), null, typeof(PersistentUnityEventBase<Guid>));

        Assert.IsType<PersistentButtonNestedButtonClickedEvent<Guid>>(read);
    }

    [Fact]
    public void OutlineComesBackThroughItsMeshEffectBase()
    {
        var outline = new PersistentOutline<long>
        {
            effectColor = Color<long>(0f, 0f, 0f, 0.5f),
            effectDistance = new PersistentVector2<long> { x = 1f, y = -1f },
            useGraphicAlpha = true,
        };

        // Read into a PersistentBaseMeshEffect target, the outline must come back as
        // PersistentOutline with its color, distance and flag.
        var read = RoundTrip(outline, new PersistentBaseMeshEffect<long>(), typeof(PersistentBaseMeshEffect<long>));

        var back = Assert.IsType<PersistentOutline<long>>(read);
        SameColor(outline.effectColor, back.effectColor);
        Assert.Equal((1f, -1f), (back.effectDistance.x, back.effectDistance.y));
        Assert.True(back.useGraphicAlpha);
    }

    // The public fields of expected and actual hold the same values, nested objects and arrays
    // field by field.
    static void SameFields(object expected, object actual)
    {
        // Leaf values (null, strings, Guids, primitives and enums) are compared with Assert.Equal,
        // so a null expected value requires a null actual one.
        if (expected == null || expected is string || expected is Guid || expected.GetType().IsPrimitive || expected.GetType().IsEnum)
        {
            Assert.Equal(expected, actual);
            return;
        }
        // IsType demands the exact type, so a round trip that lands on a base type fails here.
        Assert.IsType(expected.GetType(), actual);
        // Arrays must match in length, and then each element is compared recursively.
        if (expected is Array array)
        {
            Assert.Equal(array.Length, ((Array)actual).Length);
            for (int i = 0; i < array.Length; i++)
            {
                SameFields(array.GetValue(i), ((Array)actual).GetValue(i));
            }
            return;
        }
        // Other objects, structs such as engine colors included, recurse over public instance
        // fields only; properties and non-public fields are not compared.
        foreach (var field in expected.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            SameFields(field.GetValue(expected), field.GetValue(actual));
        }
    }

    // Objects of the types the model held only a writer or only a reader for, and the object to
    // read each into (engine object surrogates need one).
    public static TheoryData<object, object> OneHalfObjects()
    {
        // Each row holds the object to write and the target to read into; a null target means the
        // read type is the saved object's own type.
        var data = new TheoryData<object, object>
        {
            { new PersistentGradient<Guid> { colorKeys = new[] { new PersistentGradientColorKey<Guid>(), new PersistentGradientColorKey<Guid>() }, alphaKeys = new[] { new PersistentGradientAlphaKey<Guid>() } }, null },
            { new PersistentGradient<long> { alphaKeys = new[] { new PersistentGradientAlphaKey<long>(), new PersistentGradientAlphaKey<long>() } }, null },
            { new PersistentAnimationTriggers<Guid> { normalTrigger = "Normal", disabledTrigger = "Disabled" }, null },
            { new PersistentToggle<Guid> { navigation = new PersistentNavigation<Guid>(), spriteState = new PersistentSpriteState<Guid>(), animationTriggers = new PersistentAnimationTriggers<Guid> { pressedTrigger = "Pressed" }, transition = UnityEngine.UI.Selectable.Transition.Animation, targetGraphic = Guid.NewGuid(), interactable = true }, new PersistentSelectable<Guid>() },
            { new PersistentButton<Guid> { onClick = new PersistentButtonNestedButtonClickedEvent<Guid>(), colors = new PersistentColorBlock<Guid> { normalColor = Color<Guid>(1f, 0f, 0f, 1f) }, image = Guid.NewGuid() }, new PersistentSelectable<Guid>() },
            { new PersistentScrollbar<long> { navigation = new PersistentNavigation<long>(), spriteState = new PersistentSpriteState<long>(), targetGraphic = 7, image = 8, interactable = true }, new PersistentSelectable<long>() },
            { new PersistentDropdown<long>(), new PersistentSelectable<long>() },
            { new PersistentTexture3D<Guid>(), new PersistentTexture3D<Guid>() },
            { new PersistentParticleSystemForceField<Guid> { shape = UnityEngine.ParticleSystemForceFieldShape.Box, startRange = 0.5f, gravityFocus = 2f, rotationRandomness = new PersistentVector2<Guid> { x = 1f, y = 2f }, multiplyDragByParticleSize = true, vectorField = Guid.NewGuid(), drag = new PersistentParticleSystemNestedMinMaxCurve<Guid>() }, new PersistentParticleSystemForceField<Guid>() },
            { new PersistentParticleSystemForceField<long> { endRange = 3f, length = 4f, multiplyDragByParticleVelocity = true, vectorField = 9, gravity = new PersistentParticleSystemNestedMinMaxCurve<long>() }, new PersistentParticleSystemForceField<long>() },
            { new PersistentTerrainToolState<long> { Height = 2f, XSize = 3f, ZSpacing = 0.5f, Grid = new[] { 1f, 2f }, HeightMap = new[] { 0.25f }, CutoutTexture = 11 }, new PersistentMonoBehaviour<long>() },
            { new PersistentTMP_StyleSheet<Guid>(), new PersistentTMP_StyleSheet<Guid>() },
            { new TMPro.VertexGradient { topLeft = new UnityEngine.Color(1f, 0f, 0f, 1f), bottomRight = new UnityEngine.Color(0f, 0f, 1f, 0.5f) }, null },
            { new PersistentParticleSystemNestedMinMaxCurve<long>(), null },
        };
        // Each of these types is written as a default instance and read into a
        // PersistentMonoBehaviour target, and it must still come back as its own type.
        foreach (var type in new[] { typeof(Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long>), typeof(Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long>), typeof(Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long>), typeof(Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long>), typeof(Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long>), typeof(Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long>), typeof(Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long>), typeof(PersistentTerrainBrushSource<long>), typeof(UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long>) })
        {
            // Activator.CreateInstance needs a public parameterless constructor on each listed
            // type.
            data.Add(Activator.CreateInstance(type), new PersistentMonoBehaviour<long>());
        }
        return data;
    }

    [Theory]
    [MemberData(nameof(OneHalfObjects))]
    public void ObjectsTheModelHeldOneHalfOfSaveAndLoadBack(object saved, object target)
    {
        // The read type comes from the target when there is one, else from the saved object; for
        // example, the Toggle row is read as PersistentSelectable<Guid> and must come back as
        // PersistentToggle<Guid>.
        var read = RoundTrip(saved, target, (target ?? saved).GetType());

        SameFields(saved, read);
    }

    [Fact]
    public void EmptyMessageGivesNewObject()
    {
        // A new MemoryStream holds no bytes, yet reading it with no target must still give an
        // object of the requested type.
        var block = Model.Deserialize(new MemoryStream(), null, typeof(PersistentColorBlock<Guid>));
        var eventBase = Model.Deserialize(new MemoryStream(), null, typeof(PersistentUnityEventBase<Guid>));

        var empty = Assert.IsType<PersistentColorBlock<Guid>>(block);
        Assert.Null(empty.normalColor);
        // 0 is the float default, so no field was filled from the empty stream.
        Assert.Equal(0f, empty.colorMultiplier);
        // The base event type gives a plain PersistentUnityEventBase here, unlike the nested click
        // event that is read back from written bytes.
        Assert.IsType<PersistentUnityEventBase<Guid>>(eventBase);
    }
}
