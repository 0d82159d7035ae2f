/*
 * Runs in edit mode to flatten a cubemap's six faces into one vertical strip texture and write it
 * as JPG or PNG, and to read such a strip back into the skybox material's cubemap. Setting the
 * generate or loadsky flag makes the next Update run the save or the load once and then clear the
 * flag. Start has to run first because it fills the faces array, and that array's order decides
 * which strip slot each face uses.
 */
using UnityEngine;

using System.IO;

[ExecuteInEditMode()]
public class SkyboxSaver : MonoBehaviour {
	public enum SaveMethod {
		RAW,
		ByteBinary,
		ColorBinary,
		JPG,
		PNG,
	}
	public SaveMethod saveMethod; 

	public Cubemap newCube;
	public bool generate;
	public bool loadsky;

	bool usePng = false;
	/// <summary>
	/// Save and load share this order: entry i maps to the i-th block of width*width pixels in the
	/// strip.
	/// </summary>
	CubemapFace[] faces = new CubemapFace[6];
	string[] files = new string[6];
	string fileName = "./sky.png";

	void Start () {
		faces[0] = CubemapFace.NegativeX;
		faces[1] = CubemapFace.NegativeY;
		faces[2] = CubemapFace.NegativeZ;
		faces[3] = CubemapFace.PositiveX;
		faces[4] = CubemapFace.PositiveY;
		faces[5] = CubemapFace.PositiveZ;

		if(usePng){
			files[0] = "./negx.png";
			files[1] = "./negy.png";
			files[2] = "./negz.png";
			files[3] = "./posx.png";
			files[4] = "./posy.png";
			files[5] = "./posz.png";
		}
		else{
			files[0] = "./negx.jpg";
			files[1] = "./negy.jpg";
			files[2] = "./negz.jpg";
			files[3] = "./posx.jpg";
			files[4] = "./posy.jpg";
			files[5] = "./posz.jpg";
		}
	}

	void Update () {
		if(generate){
			SaveToImages();
			generate = false;
		}
		if(loadsky){
			LoadFromImages();
			loadsky = false;
		}
	}

	public void SaveToImages() {
		if(newCube){
			// w is the number of pixels in one face. For example, a 256-wide cube gives 65536, so
			// the strip is 256x1536 and holds 6*65536 pixels.
			int w = newCube.width * newCube.width;
			Texture2D tex = new Texture2D(newCube.width , newCube.width*6 , newCube.format , false);
			Color[] c = new Color[w*6];
			for(int i=0; i<6; i++){
				Color[] cs = newCube.GetPixels(faces[i]);
				for(int j=0; j<w; j++){
					// Face i is copied to offset i*w, so faces stack in faces[] order. SetPixels
					// fills rows from the bottom up, so faces[0] ends up at the bottom of the
					// strip.
					c[(i*w)+j] = cs[j];
				}
			}

			switch(saveMethod){
			case SaveMethod.JPG:
				tex.SetPixels(c);
				tex.Apply();
				System.IO.File.WriteAllBytes(fileName , tex.EncodeToJPG(80));
				break;
			case SaveMethod.PNG:
				tex.SetPixels(c);
				tex.Apply();
				System.IO.File.WriteAllBytes(fileName , tex.EncodeToPNG());
				break;
			}
		}
	}
	
	/// <summary>
	/// A given tex is used as the strip directly. Otherwise the strip is decoded from fileName, and
	/// LoadImage resizes the texture to the file's own dimensions.
	/// </summary>
	public void LoadFromImages( Texture2D tex = null ) {
		Cubemap cube = (Cubemap) RenderSettings.skybox.GetTexture("_Tex");
		int w = newCube.width * newCube.width;
		
		Texture2D dome;
		Color[] cs;
		Color[] c = new Color[w];

		if(tex){
			cs = tex.GetPixels();
		}else{
			if(usePng){
				dome = new Texture2D(newCube.width , newCube.width*6 , TextureFormat.ARGB32 , false);
			}else{
				dome = new Texture2D(newCube.width , newCube.width , TextureFormat.RGB24 , false);
			}

			dome.LoadImage(System.IO.File.ReadAllBytes(fileName));
			dome.Apply();
			cs = dome.GetPixels();
		}

		for(int i=0; i<6; i++){
			for(int j=0; j<w; j++){
				c[j] = cs[(i*w)+j];
			}
			cube.SetPixels(c , faces[i]);
			// Logs how far each loaded face drifts from newCube's face, which shows the loss from
			// encoding.
			GetDiff(newCube.GetPixels(faces[i]) , c);
		}
		cube.Apply();
		Debug.Log("done!");
	}

	/// <summary>
	/// Sums the absolute per-channel differences over color1's length, so color2 must be at least
	/// that long. Color.black has alpha 1, so the logged alpha total is one above the raw sum.
	/// </summary>
	public void GetDiff(Color[] color1, Color[] color2){
		Color diff = Color.black;
		for(int i=0; i< color1.Length; i++){
			diff.a += Mathf.Abs(color1[i].a - color2[i].a);
			diff.r += Mathf.Abs(color1[i].r - color2[i].r);
			diff.g += Mathf.Abs(color1[i].g - color2[i].g);
			diff.b += Mathf.Abs(color1[i].b - color2[i].b);
		}
		Debug.Log("Total Color Diff : " + diff);
	}
}
