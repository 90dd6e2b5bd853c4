/*
 * At Start, puts this object's Rigidbody to sleep if it has one, then removes this component.
 */
using UnityEngine;
 
public class RigidbodySleep : MonoBehaviour
{
    void Start()
    {
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (rigidbody != null)
        {
            rigidbody.Sleep();
        }
        UnityEngine.Object.Destroy(this);
    }
}
