/*
 * Creates or instantiates GameObjects under a parent with local position, rotation and scale reset
 * to identity. It also removes objects, components or all children, using deferred Destroy while
 * playing and DestroyImmediate in edit mode, where Destroy is not allowed.
 */
using System;
using System.Linq;
using UnityEngine;

namespace PeldaTo.Splines
{
    public static class UOUtility
    {
        public static GameObject Create(string name, GameObject parent, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            // Assigning transform.parent keeps the world pose, so the local values are reset
            // afterwards to place the object at the parent's origin. A null parent throws here.
            go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
            return go;
        }

        public static GameObject Instantiate(GameObject prefab, Transform parent)
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab, parent);
            // The clone gets the prefab's own local pose under the parent, which these lines
            // replace with identity.
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            return go;
        }

        public static void Destroy(GameObject go)
        {
            if (Application.isPlaying)
                UnityEngine.Object.Destroy(go);
            else
                UnityEngine.Object.DestroyImmediate(go);
        }

        public static void Destroy(Component comp)
        {
            if (Application.isPlaying)
                UnityEngine.Object.Destroy(comp);
            else
                UnityEngine.Object.DestroyImmediate(comp);
        }

        public static void DestroyChildren(GameObject go)
        {
            // Children are copied into an array first, because DestroyImmediate in edit mode
            // removes them from the hierarchy while the loop is still enumerating it.
            Transform[] transforms = go.transform.Cast<Transform>().ToArray();
            foreach (Transform t in transforms)
                Destroy(t.gameObject);
        }
    }
}
