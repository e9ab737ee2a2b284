/*
 * Renders arc, line and label descriptions with pooled LineRenderer and TextMesh children of this
 * object that are reused every frame. Callers run BeginFrame, then any Draw calls, then EndFrame.
 * BeginFrame rewinds the pool counters, and each drawn item takes the next pooled object, creating
 * one when all are in use. EndFrame hides whatever was not taken that frame. The pools only grow;
 * unneeded objects are deactivated, never destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBDALIO.Biomech
{
	/// <summary>
	/// Editor/Play drawing host for BioMech visuals.
	/// Uses LineRenderer pools with two materials: depth-tested and overlay (ZTest Always).
	/// No Debug.DrawLine, no OnDrawGizmos.
	/// </summary>
	[ExecuteAlways]
	public sealed class RuntimeDrawManager : MonoBehaviour, IBioMechVisualizer
	{
		/// <summary>
		/// The overlay flag picks one of these two each time a line is taken from the pool; a null
		/// choice leaves the line's current material in place.
		/// </summary>
		[Header("Materials")]
		public Material depthTestedMaterial;
		public Material overlayMaterial;

		[Tooltip("Use overlay material (ZTest Always) for on-top debug visuals.")]
		public bool overlay = false;

		[Tooltip("Line width in world units.")]
		public float lineWidth = 0.01f;

		[Header("Quality")]
		[Tooltip("Global quality multiplier for arc tessellation (1 = default, higher = smoother).")]
		public float arcQuality = 1.5f;
		[Tooltip("Minimum segments per arc.")]
		public int minArcSegments = 12;
		[Tooltip("Maximum segments per arc.")]
		public int maxArcSegments = 128;

		/// <summary>
		/// Holds every line created so far; _used counts entries handed out this frame and never
		/// exceeds the pool size.
		/// </summary>
		private readonly List<LineRenderer> _pool = new List<LineRenderer>();
		private int _used = 0;

		private readonly List<TextMesh> _labelPool = new List<TextMesh>();
		private int _labelsUsed = 0;

		/// <summary>
		/// Re-adoption runs only while a pool is empty and takes only direct children with the
		/// exact pool names, so enabling again adds no duplicates.
		/// </summary>
		private void OnEnable()
		{
			// Re-adopt child objects that outlived a script or scene reload.
			if (_pool.Count == 0)
				foreach (var lr in GetComponentsInChildren<LineRenderer>(true))
					if (lr.transform.parent == transform && lr.gameObject.name == "BM_Line") _pool.Add(lr);
			if (_labelPool.Count == 0)
				foreach (var tm in GetComponentsInChildren<TextMesh>(true))
					if (tm.transform.parent == transform && tm.gameObject.name == "BM_Label") _labelPool.Add(tm);
		}

		public void BeginFrame()
		{
			_used = 0;
			_labelsUsed = 0;
		}

		/// <summary>
		/// Hides pooled objects beyond this frame's counts; without a BeginFrame before the draws,
		/// the counters keep rising and every frame creates new objects.
		/// </summary>
		public void EndFrame()
		{
			for (int i = _used; i < _pool.Count; i++) _pool[i].gameObject.SetActive(false);
			for (int i = _labelsUsed; i < _labelPool.Count; i++) _labelPool[i].gameObject.SetActive(false);
		}

		public void DrawArcs(List<ArcSpec> arcs)
		{
			if (arcs == null) return;
			foreach (var a in arcs) DrawArc(a);
		}

		public void DrawLines(List<LineSpec> lines)
		{
			if (lines == null) return;
			foreach (var l in lines) DrawLine(l);
		}

		public void DrawLabels(List<LabelSpec> labels)
		{
			if (labels == null) return;
			foreach (var lab in labels) DrawLabel(lab);
		}

		private LineRenderer GetLine()
		{
			// All pooled lines are taken, so a new child is created and appended, growing the pool
			// by one.
			if (_used == _pool.Count)
			{
				var go = new GameObject("BM_Line");
				go.transform.SetParent(transform, false);
				var lr = go.AddComponent<LineRenderer>();
				lr.useWorldSpace = true;
				lr.textureMode = LineTextureMode.Stretch;
				lr.alignment = LineAlignment.View;
				_pool.Add(lr);
			}
			var line = _pool[_used]; _used++;
			line.gameObject.SetActive(true);

			// Select material based on overlay flag
			var mat = overlay ? overlayMaterial : depthTestedMaterial;
			if (mat != null) line.material = mat;

			// Width is reapplied on every take, so a lineWidth change affects reused lines at
			// once.
			line.widthMultiplier = lineWidth;
			return line;
		}

		private void DrawArc(ArcSpec a)
		{
			if (!a.IsRenderable()) return;
			var lr = GetLine();
			lr.positionCount = 0; // reset
			lr.startColor = lr.endColor = a.color;

			// The segment count follows arc length: e.g. radius 0.2 m and sweep 90° give 0.314 m ×
			// 12 (quality 1.5) = 3.77, rounded up to 4, then clamped up to 12.
			int steps = Mathf.CeilToInt((a.radius * Mathf.Deg2Rad * Mathf.Abs(a.sweepDegrees)) * (8f * Mathf.Max(0.1f, arcQuality)));
			// The Max guards keep at least 3 segments and stop a maximum set below the minimum
			// from inverting the clamp.
			steps = Mathf.Clamp(steps, Mathf.Max(3, minArcSegments), Mathf.Max(minArcSegments, maxArcSegments));
			lr.positionCount = steps + 1;

			Vector3 axis = a.planeNormal.normalized;
			Vector3 start = a.startDirection.normalized;
			float sweep = a.sweepDegrees;
			// A negative sweep gives a negative step, so the points turn the other way about the
			// same axis.
			float step = sweep / steps;

			for (int i = 0; i <= steps; i++)
			{
				float ang = step * i;
				Quaternion rot = Quaternion.AngleAxis(ang, axis);
				Vector3 dir = rot * start;
				Vector3 pos = a.origin + dir * a.radius;
				lr.SetPosition(i, pos);
			}
		}

		private void DrawLine(LineSpec l)
		{
			if (!l.valid) return;
			var lr = GetLine();
			lr.positionCount = 2;
			lr.startColor = lr.endColor = l.color;
			lr.SetPosition(0, l.from);
			lr.SetPosition(1, l.to);
		}

		private TextMesh GetLabel()
		{
			if (_labelsUsed == _labelPool.Count)
			{
				var go = new GameObject("BM_Label");
				go.transform.SetParent(transform, false);
				var tm = go.AddComponent<TextMesh>();
				tm.anchor = TextAnchor.MiddleCenter;
				tm.characterSize = 0.02f;
				_labelPool.Add(tm);
			}
			var label = _labelPool[_labelsUsed]; _labelsUsed++;
			label.gameObject.SetActive(true);
			return label;
		}

		private void DrawLabel(LabelSpec lab)
		{
			if (!lab.valid) return;
			var tm = GetLabel();
			tm.color = lab.color;
			tm.text = lab.text;
			tm.transform.position = lab.worldPos;
			tm.fontSize = 28;
			// Character size is half the spec size with a floor of 0.001, e.g. size 0.05 gives
			// 0.025 at the fixed font size of 28.
			tm.characterSize = Mathf.Max(0.001f, lab.size) / 2f;
			// Billboarding needs a camera tagged main; the text is turned to match the camera's
			// forward direction, so it faces the same way the camera looks.
			if (lab.billboard && Camera.main)
			{
				tm.transform.rotation = Quaternion.LookRotation(Camera.main.transform.forward, Vector3.up);
			}
		}
	}
}
