/*
 * Draws each added pair of world points as a flat line strip in one dynamic mesh, with a marker
 * object at both ends of every pair. addConnection and clear only record the change and raise a
 * flag, so any number of calls in one frame cost a single rebuild in the next Update. Each rebuild
 * recycles the previous markers, clears the extruder and rewrites the same mesh, while every frame
 * scrolls the line texture.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectionsVisualization : MonoBehaviour
{
	public Material connectionLineMaterial;
	public float lineWidth = 0.1f;
	public GameObject positionMarkerGO;

	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;
	
	private IList<GameObject> objectsNeedingCleanup = new List<GameObject>();
	private IList<Connection> connections = new List<Connection>();
	
	private bool needsUpdate;
	private Vector2 textureOffset;
	/// <summary>
	/// Copy of connectionLineMaterial made in Awake, so scrolling its texture offset leaves the
	/// shared asset unchanged; it is destroyed in OnDestroy along with the mesh.
	/// </summary>
	private Material connectionLineMaterialInstance;
	private Mesh mesh;
	private PlaneExtruder lineExtruder;

	private void Awake()
	{
		meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshFilter = gameObject.AddComponent<MeshFilter>();
		
		this.mesh = new Mesh();
		this.mesh.MarkDynamic();
		
		// lineWidth is read only here, so changing it after Awake does not change the lines.
		this.lineExtruder = new PlaneExtruder(lineWidth, false);
		this.lineExtruder.setUVRange(0,1,1,1);
		
		positionMarkerGO.CreatePool();
		
		connectionLineMaterialInstance = Instantiate(connectionLineMaterial);
		meshRenderer.sharedMaterial = connectionLineMaterialInstance;
	}
	
	private void cleanup()
	{
		foreach (GameObject marker in objectsNeedingCleanup)
			marker.Recycle();
        objectsNeedingCleanup.Clear();
	}
	
	private void OnDestroy()
	{
		cleanup();
		
		Destroy(mesh);
		Destroy(connectionLineMaterialInstance);
	}
	
	public void addConnection(Vector3 point1, Vector3 point2)
	{
		connections.Add(new Connection(point1, point2));
		
		needsUpdate = true;
	}
	
	public void clear()
	{
		connections.Clear();
		
		needsUpdate = true;
	}
	
	void Update ()
	{
		if (needsUpdate)
		{
			needsUpdate = false;
			updateVisualization();
		}
		
		// Scrolls at a quarter texture unit per second of real time, so the lines keep moving when
		// the time scale is zero.
		textureOffset.y -= Time.unscaledDeltaTime / 4f;
		connectionLineMaterialInstance.mainTextureOffset = textureOffset;
	}
	
	public void updateVisualization()
	{
		this.cleanup();
		this.lineExtruder.clear();
		
		foreach (Connection connection in connections)
		{
			var point0 = connection.point1;
			var point1 = connection.point2;

			var direction = (point0 - point1).normalized;
			this.lineExtruder.extrude(point0, direction, Vector3.up);
			this.lineExtruder.extrude(point1, direction, Vector3.up);
			this.lineExtruder.end();
			
			GameObject positionMarker = positionMarkerGO.Spawn(transform, point0);
			positionMarker.transform.up = Vector3.up;
			this.objectsNeedingCleanup.Add(positionMarker);
			
			positionMarker = positionMarkerGO.Spawn(transform, point1);
			positionMarker.transform.up = Vector3.up;
			this.objectsNeedingCleanup.Add(positionMarker);
		}
		
		// The connection points are in world space; the world-to-local matrix places them
		// correctly under this object's transform.
		meshFilter.sharedMesh = lineExtruder.getMesh(mesh, transform.worldToLocalMatrix);
	}
	
	private class Connection
	{
		
		public Vector3 point1 { get; private set; }
		public Vector3 point2 { get; private set; }
		
		public Connection(Vector3 point1, Vector3 point2)
		{
			this.point1 = point1;
			this.point2 = point2;
		}
		
	}
}
