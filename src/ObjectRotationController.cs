using UnityEngine;

public class ObjectRotationController : MonoBehaviour
{
    [SerializeField] Transform transform;
    [SerializeField] float mult;

    float rot = 0f;

    private void OnMouseOver()
    {
        if (Input.GetMouseButtonDown(0))
        {
            rot = 6f;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // Spin decays by 20 per second from 6, so a click rotates for 0.3 s; clamping at zero
        // stops it reversing.
        rot = Mathf.Max(rot - 20f * Time.deltaTime, 0f);

        // rot is per 60th of a second; scaled by deltaTime, the total turn keeps to any frame rate.
        transform.localEulerAngles += new Vector3(0,0, mult* rot * 60f * Time.deltaTime);
    }
}
