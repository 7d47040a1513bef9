/*
 * While enabled, spins the object about its forward axis at 40 degrees per second, restarting from
 * the identity rotation each time it is enabled.
 */
using UnityEngine;

public class AutoRotate : MonoBehaviour
{
    private bool isStartRotate;
    private float time;

    private void OnEnable()
    {
        time = 0;
        transform.rotation = Quaternion.identity;///归正
        isStartRotate = true;
    }

    private void OnDisable()
    {
        isStartRotate = false;
    }

    private void Update()
    {
        if (isStartRotate)
        {
            time += Time.deltaTime;

            // The angle grows with time since the last enable, so after 2 seconds it is -80
            // degrees.
            transform.localRotation = Quaternion.AngleAxis(-time * 40, Vector3.forward);
        }
    }
}
