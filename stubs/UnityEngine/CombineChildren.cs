// Stand-in for CombineChildren, the Standard Assets script that ships with the engine and merges the meshes
// under its object into one for drawing. Rendering is not rebuilt here, so it is a plain component.
using UnityEngine;

public class CombineChildren : MonoBehaviour
{
}
