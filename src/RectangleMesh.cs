/*
 * Builds one coloured quad of Width × Height, centred on the object at its local z, and assigns it
 * to the MeshFilter. Start generates the quad if no mesh exists yet. ChangeColor rewrites only the
 * vertex colours, building the mesh first if needed. Each regeneration destroys the previous mesh,
 * and OnDestroy frees the last one.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class RectangleMesh : MonoBehaviour
{
	#region private member
	
	[Header("Mesh Properties")]
	public float Width;
	public float Height;
	public Color MeshColor;

	private MeshFilter _mMeshFilter;
	
	private Mesh _mMesh;
	
	private Vector3[] _mVertices;
	
	private Vector2[] _mUVs;
	
	private int[] _mIndices;

	private Color[] _mVertexColors;
	#endregion
	
	#region private method
	
	private void CleanOldMeshData()
	{
		if (_mMesh != null)
		{
			Destroy(_mMesh);
		}
	}
	
	#endregion
	
	#region public method
	
	public void GenerateMesh()
	{
		CleanOldMeshData();
		float z = transform.localPosition.z;
		// Corners run bottom-left, top-left, top-right, bottom-right. For example, Width 4 and
		// Height 2 give x in ±2 and y in ±1.
		_mVertices = new Vector3[]
		{
			new Vector3(-Width / 2, -Height / 2, z),
			new Vector3(-Width / 2, Height / 2, z),
			new Vector3(Width / 2, Height / 2, z),
			new Vector3(Width / 2, -Height / 2, z)
		};

		// Each corner maps to the matching texture corner; the Vector3 literals convert implicitly
		// to Vector2.
		_mUVs = new Vector2[]
		{
			new Vector3(0, 0),
			new Vector3(0, 1),
			new Vector3(1, 1),
			new Vector3(1, 0),
		};
		
		// Both triangles wind clockwise as seen from -z, which Unity renders as the front face.
		_mIndices = new int[]
		{
			0, 1, 2, // first triangle indices
			2, 3, 0 // second triangle indices
		};

		_mVertexColors = new Color[4];
		for (int i = 0; i < 4; i++)
		{
			_mVertexColors[i] = MeshColor;
		}

		_mMesh = new Mesh
		{
			vertices = _mVertices,
			uv = _mUVs,
			triangles = _mIndices,
			colors = _mVertexColors
		};
		
		if (_mMeshFilter == null)
		{
			_mMeshFilter = GetComponent<MeshFilter>();
		}
		_mMeshFilter.mesh = _mMesh;

		_mMeshFilter.mesh.RecalculateNormals();
	}
	
	public void ChangeColor(Color color)
	{
		// The mesh must exist before colours can be written through the filter.
		if (_mMesh == null)
			GenerateMesh();
		MeshColor = color;
		_mVertexColors = new Color[4];
		for (int i = 0; i < 4; i++)
		{
			_mVertexColors[i] = MeshColor;
		}
		if (_mMeshFilter == null)
		{
			_mMeshFilter = GetComponent<MeshFilter>();
		}
		// Only the colours change, so new Width or Height values need GenerateMesh.
		_mMeshFilter.mesh.colors = _mVertexColors;
	}
	#endregion

	private void OnDestroy ()
	{
		Destroy(_mMesh);
	}
    private void Awake()
    {
        if (_mMeshFilter == null)
        {
            _mMeshFilter = GetComponent<MeshFilter>();
        }
    }

	// Use this for initialization
	private void Start ()
	{
	    if (_mMesh == null)
	        GenerateMesh();
	}
}
