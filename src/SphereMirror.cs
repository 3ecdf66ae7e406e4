/*
 * Mirrors the sphere's texture horizontally by flipping each U coordinate at start.
 */
using UnityEngine;

public class SphereMirror : MonoBehaviour {
	
	void Start () {
		Vector2[] uvs = transform.GetComponent<MeshFilter>().mesh.uv;
		for (int i=0; i<uvs.Length; i++)
			uvs[i] = new Vector2(1 - uvs[i].x, uvs[i].y);
			transform.GetComponent<MeshFilter>().mesh.uv = uvs;
	}
	
	void Update () {
	}
}
