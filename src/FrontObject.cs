/*
 * Snaps this object to its parent's world position every frame, so it must have a parent.
 */
using UnityEngine;

public class FrontObject : MonoBehaviour
{

    private void OnEnable()
    {

    }

    void Update()
    {
        var t = transform;
        t.position = t.parent.position;
    }
}
