using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using OBDALIO.Unity.SDK;

/// <summary>
///  LineGrid UI element script.
///  Draws a subdivided grid
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(Renderer))]
[ExecuteInEditMode]
public class LineGrid : MonoBehaviour
{
	/// <summary>
	/// The size of the grid (Diameter not radius)
	/// </summary>
	public float Size = 12f;

	/// <summary>
	/// The W subdevisions.
	/// </summary>
	public int WidthSubdevisions = 24;

	/// <summary>
	/// The H subdevisions.
	/// </summary>
	public int HeightSubdevisions = 24;

	/// <summary>
	/// The cells per meter when matching a scaled node.
	/// </summary>
	public int CellsPerMeter = 1;

	/// <summary>
	/// Size that the mesh was last generated for
	/// </summary>
	private float _size;

	/// <summary>
	/// Vertical subdevisions that the mesh was last generated for
	/// </summary>
	private int _widthSubdivisions;

	/// <summary>
	/// Horizontal subdevisions that the mesh was last generated for
	/// </summary>
	private int _heightSubdivisions;

	/// <summary>
	/// Material for gridlines
	/// </summary>
	private Material _baseMaterial;

	/// <summary>
	/// Material for center crosshair
	/// </summary>
	private Material _highlightMaterial;

	/// <summary>
	/// Match grid density with grid scale
	/// </summary>
	public bool MatchDimensions;

	/// <summary>
	/// Color of grid lines
	/// </summary>
	public Color BaseColor;

	/// <summary>
	/// Color of center cross hairs
	/// </summary>
	public Color HighlightColor;

	[SerializeField]
	private bool _verboseLog;

	/// <inheritdoc />
	void Start()
	{
		GenerateLines();
	}

	/// <summary>
	/// Generates a subdivided line grid
	/// </summary>
	private void GenerateLines()
	{
		if (_verboseLog)
			this.Log("Generating lines...");

		// Rounds down to an even count so the middle line index (half the count) lands on an exact
		// grid line; 7 becomes 6, and 0 or 1 become 0 and are then raised to 1.
		_widthSubdivisions = WidthSubdevisions = Mathf.Max(1, 2 * (WidthSubdevisions / 2));
		_heightSubdivisions = HeightSubdevisions = Mathf.Max(1, 2 * (HeightSubdevisions / 2));
		// A negative size is clamped to zero, which collapses every vertex onto the origin.
		_size = Size = Mathf.Max(0, Size);

		Mesh mesh = new Mesh();
		mesh.subMeshCount = 2;

		// The four corner names describe a grid rotated about Y; each is half the size out along
		// both axes, so a size of 12 puts corners at plus or minus 6.
		Vector3 right = new Vector3(-1, 0, 1) * Size / 2;
		Vector3 left = new Vector3(1, 0, 1) * Size / 2;
		Vector3 bottom = new Vector3(-1, 0, -1) * Size / 2;
		Vector3 top = new Vector3(1, 0, -1) * Size / 2;
		Vector3 stepX = (left - right) / _widthSubdivisions;
		Vector3 stepY = (right - bottom) / _heightSubdivisions;
		// Capacity is an upper bound; the skipped centre lines make the real count smaller.
		List<Vector3> vertices = new List<Vector3>((_heightSubdivisions + 1) * 2 + 2 + (_widthSubdivisions + 1) * 2 + 2 + 4);

		for (int y = 0; y < _heightSubdivisions + 1; y++)
		{
			// The centre row is left out here and drawn by the highlight submesh instead, so it is
			// not drawn twice.
			if (y == _heightSubdivisions / 2)
				continue;

			vertices.Add(bottom + stepY * y);
			vertices.Add(top + stepY * y);
		}

		for (int x = 0; x < _widthSubdivisions + 1; x++)
		{
			if (x == _widthSubdivisions / 2)
				continue;

			vertices.Add(right + stepX * x);
			vertices.Add(bottom + stepX * x);
		}

		// append cross lines for center
		vertices.Add(new Vector3(0, 0, 1) * Size / 2);
		// These four vertices must stay last: submesh 1 takes exactly the final four indices.
		vertices.Add(new Vector3(0, 0, -1) * Size / 2);
		vertices.Add(new Vector3(1, 0, 0) * Size / 2);
		vertices.Add(new Vector3(-1, 0, 0) * Size / 2);

		// skip last 4 vertices
		var indices = Enumerable.Range(0, vertices.Count - 4).ToArray();

		mesh.vertices = vertices.ToArray();
		mesh.SetIndices(indices, MeshTopology.Lines, 0);
		mesh.SetIndices(new[] { vertices.Count - 4, vertices.Count - 3, vertices.Count - 2, vertices.Count - 1 }, MeshTopology.Lines, 1);
		mesh.SetSubMesh(0, new UnityEngine.Rendering.SubMeshDescriptor(0, vertices.Count - 4, MeshTopology.Lines), UnityEngine.Rendering.MeshUpdateFlags.Default);
		mesh.SetSubMesh(1, new UnityEngine.Rendering.SubMeshDescriptor(vertices.Count - 4, 4, MeshTopology.Lines), UnityEngine.Rendering.MeshUpdateFlags.Default);

		var renderer = GetComponent<Renderer>();
		var filter = GetComponent<MeshFilter>();

		if (renderer.sharedMaterials != null && renderer.sharedMaterials.Length > 0 && renderer.sharedMaterials[0])
		{
			// Writes to the shared material, so every renderer using that material changes colour
			// too.
			renderer.sharedMaterials[0].color = BaseColor;
		}
		else
		{
			this.LogError($"Shared material at index 0 is null for {name}");
		}

		// A second material is optional; without it the centre cross uses whatever the renderer
		// falls back to.
		if (renderer.sharedMaterials != null && renderer.sharedMaterials.Length > 1 && renderer.sharedMaterials[1])
		{
			renderer.sharedMaterials[1].color = HighlightColor;
		}

		filter.sharedMesh = mesh;
	}

	/// <inheritdoc />
	private void OnValidate()
	{
		// refresh mesh in editor
		if (!Application.isPlaying && GetComponent<Renderer>() && enabled)
			GenerateLines();
	}

	/// <summary>
	/// Match the grid subdevisions with scale
	/// </summary>
	private void ApplyMatchDimensions()
	{
		// Depth follows Z scale and width follows X scale, at least two and even; a 5.4 scale with
		// one cell per meter gives 4.
		HeightSubdevisions = Mathf.RoundToInt(transform.lossyScale.z * CellsPerMeter);
		WidthSubdevisions = Mathf.RoundToInt(transform.lossyScale.x * CellsPerMeter);
		WidthSubdevisions = Mathf.Max(2, 2 * (WidthSubdevisions / 2));
		HeightSubdevisions = Mathf.Max(2, 2 * (HeightSubdevisions / 2));
	}

	/// <inheritdoc />
	void Update()
	{
		// Match dimensions
		if(MatchDimensions)
		{
			ApplyMatchDimensions();
		}

		// refresh mesh in editor
		if (_size != Size || _widthSubdivisions != WidthSubdevisions || _heightSubdivisions != HeightSubdevisions)
		{
			GenerateLines();
		}
	}
}
