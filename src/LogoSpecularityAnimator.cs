/*
 * Sweeps the object along x from startX to endX at speed units per second, waits delay seconds,
 * then snaps back to startX and repeats forever. One coroutine started in Start drives all of it.
 */
using UnityEngine;
using System.Collections;

public class LogoSpecularityAnimator : MonoBehaviour
{
    public float startX;
    public float endX;
    public float speed;
    public float delay;

	// Use this for initialization
	void Start ()
    {
        StartCoroutine(AnimateSpecularity());
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    private IEnumerator AnimateSpecularity()
    {
        while (true)
        {
            transform.position = new Vector3(startX, transform.position.y, transform.position.z);

            // The last step can overshoot endX by up to one frame's movement. Speed must be
            // positive for x to reach endX.
            while (transform.position.x < endX)
            {
                transform.position += new Vector3(Time.deltaTime * speed, 0, 0);

                yield return null;
            }

            yield return new WaitForSeconds(delay);
        }
    }
}
