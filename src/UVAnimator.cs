/*
 * Scrolls the renderer's main texture offset by USpeed and VSpeed per second, wrapping each
 * component with % 1 so it stays strictly between -1 and 1.
 */
using UnityEngine;

public class UVAnimator : MonoBehaviour
{
    public float USpeed;
    public float VSpeed;

	// Use this for initialization
	void Start ()
    {
        
	}
	
	// Update is called once per frame
	void Update ()
    {
        Vector2 UVOffset = GetComponent<Renderer>().material.mainTextureOffset;
        UVOffset += new Vector2(USpeed * Time.deltaTime, VSpeed * Time.deltaTime); 
        UVOffset.x = UVOffset.x % 1.0f;
        UVOffset.y = UVOffset.y % 1.0f;
        GetComponent<Renderer>().material.mainTextureOffset = UVOffset;
	}
}
