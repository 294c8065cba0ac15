/*
 * Merges every child mesh into one mesh on this object. The object is moved to the origin with no
 * rotation first, so each child's localToWorldMatrix places its vertices where the merged mesh
 * will draw them. The source objects are then deactivated. GetComponentsInChildren includes this
 * object's own filter, so the loop deactivates this object too, and the line after the merge turns
 * it back on.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class CombineMeshes : MonoBehaviour {
  void Awake () {
    MeshFilter ownFilter = GetComponent<MeshFilter>();
    // Set the position and rotation to 0
    transform.position = Vector3.zero;
    transform.rotation = Quaternion.identity;
    // Get the mesh filter.
    MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
    // Create a new combine instance.
    CombineInstance[] combine = new CombineInstance[ filters.Length ];
    // Loop through and populate the combiner.
    for(int i = 0; i < filters.Length; i++){
      combine[i].mesh = filters[i].sharedMesh;
      combine[i].transform = filters[i].transform.localToWorldMatrix;
      filters[i].gameObject.active = false;
    }
    GetComponent<MeshFilter>().mesh = new Mesh();
    //Create a new mesh with the combiner and set it to the attached mesh filter
    GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
    gameObject.active = true;
    ownFilter.transform.localPosition = Vector3.zero;
  }
}
