using UnityEngine;

public class ShipMover : MonoBehaviour
{
    Vector3 _primaryPosition = Vector3.zero;

	// Use this for initialization
	void Start () {
        _primaryPosition = transform.position;
	}
	
	// Update is called once per frame
	void Update () {

        // Bobs ±0.2 units around the start position, and the roll below swings ±5 degrees; both
        // repeat every π seconds.
        transform.position = _primaryPosition + new Vector3(0, Mathf.Sin(Time.time * 2.0f) * 0.2f, 0);

        transform.eulerAngles = new Vector3(0, 0, Mathf.Cos(-Time.time * 2.0f) * 5.0f);
	}
}
