/*
 * Swings the object along x as cos(t)·3 while keeping y and z. Each instance gets a random phase
 * (0–3) and speed (1–1.7), so copies drift out of step.
 */
using UnityEngine;

public class DungeonCharacterAnimator : MonoBehaviour
{
    private float _initialRandomTime;
    private float _randomSpeed;

	// Use this for initialization
	void Start ()
    {
        _initialRandomTime = Random.Range(0, 3.0f);
        _randomSpeed = Random.Range(1.0f, 1.7f);
	}
	
	// Update is called once per frame
	void Update ()
    {
        float time = (Time.time * _randomSpeed + _initialRandomTime);
 
        transform.position = new Vector3(Mathf.Cos((time)) * 3, transform.position.y, transform.position.z);
 
        // In the first half of each 2π cycle cos falls and the object moves toward -x with x scale
        // 0.5. In the second half it moves toward +x and the x scale flips to -0.5.
        if (time % (Mathf.PI * 2) < Mathf.PI)
        {
            transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        }
        else
        {
            transform.localScale = new Vector3(-0.5f, 0.5f, 0.5f);
        }
	}
}
