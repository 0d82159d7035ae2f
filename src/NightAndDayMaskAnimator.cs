using UnityEngine;

public class NightAndDayMaskAnimator : MonoBehaviour
{
    public float speed;
    public float maxScale = 1.0f;

	// Use this for initialization
	void Start ()
    {
        transform.localScale = new Vector3(0, 0, 0);
	}
	
	// Update is called once per frame
	void Update ()
    {
        // The −π/2 shift starts the scale at 0, matching Start; it cycles from 0 to maxScale every
        // 2π/speed seconds.
        float scale = (Mathf.Sin(Time.time * speed - (Mathf.PI * 0.5f)) + 1) * 0.5f * maxScale;
        transform.localScale = new Vector3(scale, scale, scale);
	}
}
