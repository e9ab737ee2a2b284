/*
 * Plots the X, Y and Z channels of one recorded curve's local rotations as three graphs beside a
 * time marker. The user picks an animation and then one of its curves through two dropdowns. Start
 * builds the graphs and hooks up the recorder's list-change event and the dropdown and toggle
 * listeners. Refreshing the animation dropdown cascades into the curve dropdown, which picks the
 * current curve and redraws. Update moves and rescales the marker each frame and redraws while the
 * selected animation is the one being recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIO;
using OBDALIO.Mocap.View;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Recorder;
using UnityEngine;
using UnityEngine.UI;
using Animation = OBDALIO.Unity.SDK.Recorder.Animation;
using AnimationCurve = OBDALIO.Unity.SDK.Recorder.AnimationCurve;


public class GraphViewController : MonoBehaviour
{
    /// <summary>
    /// The three axis graphs live under the empty-string key; UpdateGraph and the filter toggle
    /// look them up there.
    /// </summary>
    private Dictionary<string, Graph[]> _graphsByName = new Dictionary<string, Graph[]>();
    /// <summary>
    /// Maps each item to the option object shown for it; the selection is recovered by matching the
    /// option at the dropdown's value against these values by reference.
    /// </summary>
    private Dictionary<Animation, Dropdown.OptionData> _optionByAnimation = new Dictionary<Animation, Dropdown.OptionData>();
    private Dictionary<AnimationCurve, Dropdown.OptionData> _optionByCurve = new Dictionary<AnimationCurve, Dropdown.OptionData>();
    private AnimationCurve _currentCurve;
    public Color XColor = Color.red;
    public Color YColor = Color.green;
    public Color ZColor = Color.blue;
    public Camera GraphFreeCamera;
    public Transform GraphViewport;
    public Camera FreeCamera;
    public Transform Viewport;
    public Transform CurrentTimeLine;
    public TimeLineView TimeLineView;
    public Dropdown AnimationDropdown;
    public Dropdown CurveDropdown;
    public Toggle EularFilterToggle;
    /// <summary>
    /// Marker scale captured in Start; Update multiplies its x by the camera-distance ratio.
    /// </summary>
    private Vector3 _currentTimeLineLocalScale;

    /// <summary>
    /// Camera-to-marker depth at Start, the baseline for that ratio.
    /// </summary>
    private float _cameraDistance;

    /// <summary>
    /// The graph sits under the marker's parent at local origin and on the marker's layer, so the
    /// same cameras render both.
    /// </summary>
    Graph AddGraph(GraphAxis axis)
    {
        GameObject go = new GameObject(axis.ToString());
        go.transform.SetParent(CurrentTimeLine.parent);
        go.transform.localPosition = Vector3.zero;
        var graph = go.AddComponent<Graph>();
        graph.Axis = axis;
        switch (axis)
        {
            case GraphAxis.X:
                graph.Color = XColor;
                break;
            case GraphAxis.Y:
                graph.Color = YColor;
                break;
            case GraphAxis.Z:
                graph.Color = ZColor;
                break;
        }

        go.layer = CurrentTimeLine.gameObject.layer;
        return graph;
    }

    void UpdateGraph(AnimationCurve curve)
    {
        if (_graphsByName.TryGetValue(string.Empty, out Graph[] graphs))
        {
            // Curves with two or fewer rotation samples hide the graphs instead of drawing them.
            if (curve != null && curve.LocalRotations.Count > 2)
            {
                for (int i = 0; i < graphs.Length; i++)
                {
                    graphs[i].UpdateCurve(curve.LocalRotations);
                    graphs[i].gameObject.SetActive(true);
                }
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    graphs[i].gameObject.SetActive(false);
                }
            }
        }
    }
    void Start()
    {
        // Setup stops if any listed reference is unassigned.
        if (!this.AreFieldsAssigned(new string[]
            {
                nameof(CurrentTimeLine), nameof(TimeLineView), nameof(GraphFreeCamera), nameof(GraphViewport),
                nameof(FreeCamera), nameof(Viewport), nameof(AnimationDropdown), nameof(CurveDropdown)
            }))
            return;
        
        _cameraDistance = Mathf.Abs(GraphFreeCamera.transform.position.z - CurrentTimeLine.position.z);
        _currentTimeLineLocalScale = CurrentTimeLine.localScale;

        _graphsByName[string.Empty] = new Graph[] {AddGraph(GraphAxis.X), AddGraph(GraphAxis.Y), AddGraph(GraphAxis.Z)};

        // Any change to the recorder's animation list rebuilds both dropdowns.
        Singleton<RecorderManager>.Instance.AnimationListChanged += (sender, e) => { RefreshDropdowns(); };
        RefreshDropdowns();

        AnimationDropdown.onValueChanged.AddListener((v) => { RefreshCurveDropdown(); });
        CurveDropdown.onValueChanged.AddListener(OnCurveDropdown_ValueChanged);
        EularFilterToggle.onValueChanged.AddListener((isOn) =>
        {
            foreach (Graph graph in _graphsByName[string.Empty])
            {
                graph.IsApplyEularFilter = isOn;
            }
            UpdateGraph(_currentCurve);
        });
    }

    void OnCurveDropdown_ValueChanged(int value)
    {
        AnimationCurve curve = GetSelectedAnimationCurve();
        // Redraws only when the selection resolves to a different curve object.
        if (_currentCurve != curve)
        {
            _currentCurve = curve;
            UpdateGraph(_currentCurve);
        }
    }

    Animation GetSelectedAnimation()
    {
        // When nothing matches, for example when the dropdown is empty, FirstOrDefault yields a
        // default pair whose key is null.
        return _optionByAnimation.FirstOrDefault(p =>
            AnimationDropdown.value >= 0 && AnimationDropdown.options.Count > 0 &&
            p.Value == AnimationDropdown.options[AnimationDropdown.value]).Key;
    }

    AnimationCurve GetSelectedAnimationCurve()
    {
        return _optionByCurve.FirstOrDefault(p =>
            CurveDropdown.value >= 0 && CurveDropdown.options.Count > 0 &&
            p.Value == CurveDropdown.options[CurveDropdown.value]).Key;
    }
    void RefreshDropdown<T>(Dropdown dropdown, Dictionary<T, Dropdown.OptionData> optionByItem, IEnumerable<T> items, Func<T, string> getName)
    {
        var options = new List<Dropdown.OptionData>();
        foreach (var item in items)
        {
            // A known item keeps its existing option object, so the current selection can still be
            // found after the refresh.
            if (!optionByItem.TryGetValue(item, out var option))
            {
                optionByItem[item] = option = new Dropdown.OptionData() { text = getName(item) };
            }

            options.Add(option);
        }

        // Removes items that are no longer present; ToArray snapshots the matches so the
        // dictionary is not changed while it is being enumerated.
        foreach (var pair in optionByItem.Where(pair => !items.Contains(pair.Key)).ToArray())
        {
            optionByItem.Remove(pair.Key);
        }

        // The selected option is remembered before clearing so it can be reselected in the new
        // list.
        Dropdown.OptionData dropdownOption = null;
        if (dropdown.options.Count > 0 && dropdown.value >= 0)
        {
            dropdownOption = dropdown.options[dropdown.value];
        }

        dropdown.ClearOptions();
        dropdown.AddOptions(options);

        // If the old option is gone, IndexOf returns -1 and the selection falls back to index 0.
        int valueIndex = options.IndexOf(dropdownOption);
        dropdown.value = Mathf.Max(0, valueIndex);
    }

    private void RefreshCurveDropdown()
    {
        Animation animation = GetSelectedAnimation();
        // Only curves with more than two rotations are listed, the same threshold UpdateGraph
        // uses; with no selected animation the list is empty.
        AnimationCurve[] curves = animation?.AnimationCurves.Values.Where(c => c.LocalRotations.Count > 2).ToArray() ?? new AnimationCurve[0];
        RefreshDropdown(CurveDropdown, _optionByCurve, curves, (curve) => curve.ShortPath);
        // Called directly so the curve is re-evaluated even when the list changed but the index
        // stayed the same.
        OnCurveDropdown_ValueChanged(CurveDropdown.value);
    }

    void RefreshDropdowns()
    {
        RefreshDropdown(AnimationDropdown, _optionByAnimation, Singleton<RecorderManager>.Instance.Animations, (anim) => anim.Name);
        RefreshCurveDropdown();
    }

    void Update()
    {
        // Places the marker at frame/60 units along x, for example frame 120 gives x = 2.
        CurrentTimeLine.localPosition = (float) TimeLineView.CurrentFrame / 60 * Vector3.right;
        Vector3 scale = _currentTimeLineLocalScale;
        // Width follows the current camera depth over the starting depth, for example double the
        // depth gives double the width, so the marker keeps its on-screen size.
        scale.x *= Mathf.Abs(GraphFreeCamera.transform.position.z - CurrentTimeLine.position.z) / _cameraDistance;
        CurrentTimeLine.localScale = scale;

        // Redraws live only while recording into the selected animation, so the graphs grow as new
        // samples arrive.
        if (Singleton<RecorderManager>.Instance.IsRecording &&
            Singleton<RecorderManager>.Instance.CurrentAnimation == GetSelectedAnimation())
        {
            UpdateGraph(_currentCurve);
        }
    }
}
