/*
 * Empty edit-mode mesh component declared as IMergeableGeometry.
 */
using PeldaTo.CommonTypes;
using Unity.Mathematics;
using UnityEngine;

namespace PeldaTo.Splines
{
  [ExecuteInEditMode]
  public class BendMesh : EditMeshBehaviour, IMergeableGeometry
  {
  }
}
