/*
 * Registers rendering debug controls with DebugOverlay: buttons, a toggle, a label and typed
 * commands that change lighting, reflections, shaders, backgrounds and the transforms of spawners,
 * lights and the camera at runtime. Nothing is registered until init is called, and every other
 * method runs from those callbacks. A command's text is split on commas; the first token chooses
 * the target where needed, and the next word picks the operation. Several actions call
 * ImageEffectExporter.CaptureWithDelay after changing the scene.
 */
using System;
using System.Text;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

namespace com.dalvalin.space
{
    public class RenderDebugger
    {
        /// <summary>
        /// Set by the "fx" command, and only to a name found in colorFXDict.
        /// </summary>
        public static string ForceColorFx = string.Empty;

        /// <summary>
        /// Starts at 0, so the label shows the first shader name before any toggle, and the first
        /// toggle selects index 1.
        /// </summary>
        int mShaderIndex;

		string[] mShaders = new string[]{
			"Standard (Specular setup)",
			"Custom/Space/Standard (Specular setup)"
		};

		/// <summary>
		/// One 2x2 texture reused by every background colour button, so each press overwrites the
		/// previous colour.
		/// </summary>
		Texture2D mPureColorBG = new Texture2D (2, 2);

		public void init()
		{
			DebugOverlay.AddButton ("Rendering", "Light Tweak!", () =>
			{
				// The cast depends on this name check; any other open screen makes the button do
				// nothing.
				if(Engine.screen.OpenScreen.name == "RoomDesignScreen")
				{
					RoomDesignScreen screen = (RoomDesignScreen)Engine.screen.OpenScreen;
					LightTweakPanel tweakPanel = screen.lightTweakPanel;
					if( tweakPanel != null )
					{
						tweakPanel.gameObject.SetActive( !tweakPanel.gameObject.activeSelf );
					}
				}
			} );


			DebugOverlay.AddButton ("Rendering", "Switch FX Render", () =>
			{
				// Cycles the render mode through three values: 0 to 1, 1 to 2, and 2 back to 0.
				int mode = ((int)ColorFXManager.renderMode + 1) % 3;
				ColorFXManager.renderMode = (BlendModes.RenderMode)mode;
				Debug.Log ("Fx render mode set to : " + ColorFXManager.renderMode);
			} );

			DebugOverlay.AddToggle ("Rendering", "Pixel Perfect", ( bool pp ) =>
			{
				CanvasLayers.Instance.canvas.pixelPerfect = pp;
			} );	

			DebugOverlay.AddButton ("Rendering", "Disable SH", () =>
			{
				ToggleLightProbes ();
			} );	

			DebugOverlay.AddButton ("Rendering", "Reflection Source", () =>
			{
				// Switches between the level's cubemap and reflection map; if the current
				// reflection is neither, it becomes the cubemap.
				RenderSettings.customReflection 
				= ( RenderSettings.customReflection == Engine.world.currentLevel.cubemap )
					? Engine.world.currentLevel.reflectionMap
					: Engine.world.currentLevel.cubemap;
			} );	

			DebugOverlay.AddLabel ("Rendering", "SHADER: ", () =>
			{
				return GetCurrentShader ();
			});

			DebugOverlay.AddButton ("Rendering", "Toggle Shaders", () =>
			{
				ChangeShaders ();
			} );	

			DebugOverlay.AddButton ("Rendering", "Toggle Bloom", () =>
			{
				var bloom = Engine.game.GetBloomComponent ();
				bloom.enabled = !bloom.enabled;
				Debug.Log( "bloom set : " + bloom.enabled);
				ImageEffectExporter.CaptureWithDelay(2);
			} );

			DebugOverlay.AddButton ("Rendering", "White BG", () =>
			{
				SetBGColor( Color.white );
			} );

			DebugOverlay.AddButton ("Rendering", "Green BG", () =>
			{
				SetBGColor( Color.green );
			}, "green");

			DebugOverlay.AddButton ("Rendering", "Purple BG", () =>
			{
				SetBGColor( new Color(1, 0, 1) );
			}, "purple");

			DebugOverlay.AddCommand( "light", (string s) =>
			{
				SetLights( s );
			} );

			DebugOverlay.AddCommand( "spawner", (string s) =>
			{
				SetSpawner( s );
			} );

			DebugOverlay.AddCommand( "camera", (string s) =>
			{
				SetCamera( s );
			} );


			DebugOverlay.AddCommand( "fx", (string s) =>
			{
				// An unknown name leaves ForceColorFx unchanged and logs every available fx name.
				if(Engine.GameData.colorFXDict.ContainsKey( s ))
				{
					ForceColorFx = s;
					Debug.Log( "set user color : " + s );
				}else
				{
					StringBuilder option = new StringBuilder();
					foreach( ColorFXData fx in Engine.GameData.colorFXList )
					{
						option.AppendLine( fx.fx_name );
					}
					Debug.Log( "Key not found : " + s + ". options\n" + option.ToString() );
				}
			} );	
		}

		void ToggleLightProbes()
		{
			var probes = Engine.game.GetLightProbes ();
			// Turning probes off resets their SH coefficients before hiding them; turning them on
			// reactivates them and then restores the stored SH data.
			if (probes.gameObject.activeInHierarchy) {
				probes.ResetSHCoefficients( );
				probes.gameObject.SetActive (false);
			} else {
				probes.gameObject.SetActive (true);
				probes.RestoreSHData ();
			}
			ImageEffectExporter.CaptureWithDelay(2);
		} 

		void SetAmbientIntensity( float intensity )
		{
			RenderSettings.ambientIntensity = intensity;
		}

		void SetReflectionIntensity( float intensity )
		{
			RenderSettings.reflectionIntensity = intensity;
		}

		void ChangeShaders()
		{
			// Collects the first child of each spawner that has children; the shader is then set
			// on that object and its direct children only, not deeper levels.
			var spawners = Engine.world.SceneData.spawners;
			var furnitures = new List<GameObject >();
			foreach (ObjectSpawnerBehavior item in spawners )
			{
				if( item.transform.childCount != 0 )
				{
					GameObject furniture = item.transform.GetChild( 0 ).gameObject;
					if (furniture != null) {
						furnitures.Add( furniture );
					}
				}
			}

			mShaderIndex++;
			// Wraps the index; with two shaders it alternates 0, 1, 0.
			mShaderIndex %= mShaders.Length;
			foreach (var furniture in furnitures )
			{
				ChangeObjectsShader( furniture, mShaders[mShaderIndex] );
				for( int i = 0; i < furniture.transform.childCount; ++i )
				{
					ChangeObjectsShader( furniture.transform.GetChild( i ).gameObject, mShaders[mShaderIndex] );
				}
			}

			ImageEffectExporter.CaptureWithDelay(2);
		}

		void ChangeObjectsShader( GameObject item, string shaderName )
		{
			var meshRenderer = item.GetComponent<MeshRenderer>();
			if (meshRenderer != null) {
				// sharedMaterials are edited, so the new shader applies to every renderer that
				// shares those materials.
				foreach( var material in meshRenderer.sharedMaterials )
				{
					material.shader = Shader.Find( shaderName );
				}
			}
		}

		string GetCurrentShader()
		{
			if (mShaderIndex < 0) {
				return "NOT SET";
			}
			return mShaders[mShaderIndex];
		}

		void SetBGColor( Color color )
		{
			// Every pixel is filled and Apply uploads the texture before it is handed to the
			// exporter and the scene.
			for( int i = 0; i < mPureColorBG.width; ++i )
			{
				for( int j = 0; j < mPureColorBG.height; ++j )
				{
					mPureColorBG.SetPixel(i, j, color);
				}
			}

			mPureColorBG.Apply ();

			Engine.game.GetImageEffectExporter().background = mPureColorBG;

			Engine.world.SceneData.SetBGTexture( mPureColorBG );

			ImageEffectExporter.CaptureWithDelay(3);
		}

		string[] RemoveFirstItem( string[] prms )
		{
			// Needs at least one element; an empty array gives a negative length and throws.
			string[] param = new string[ prms.Length - 1 ];

			for( int i = 0; i < param.Length; ++i )
			{
				param[i] = prms[ i + 1 ];
			}
			return param;
		}

		Vector3 GetVectorFromParams( string[] prms )
		{
			// Missing or unparsable components stay 0, so ["1","x"] gives (1,0,0); more than three
			// entries throws.
			float[] floats = new float[3];
			for( int i = 0; i < prms.Length; ++i )
			{
				float.TryParse( prms[i] , out floats[i] );
			}

			return new Vector3( floats[0], floats[1], floats[2] );
		}

		bool GenericObjectOperation( GameObject obj, string[] parameters )
		{
			bool success = true;
			// An unknown verb returns false without changing the object, so SetLights can try
			// light-specific operations next.
			switch( parameters[0] )
			{
			case "move":
				MoveObjectForward( obj, GetVectorFromParams( RemoveFirstItem( parameters ) ) );
				break;
			case "setpos":
				SetObjectPosition( obj, GetVectorFromParams( RemoveFirstItem( parameters ) ) );
				break;
			case "rotate":
				RotateObject( obj, GetVectorFromParams( RemoveFirstItem( parameters ) ) );
				break;
			case "setrot":
				SetObjectRotation( obj, GetVectorFromParams( RemoveFirstItem( parameters ) ) );
				break;
			default:
				success = false;
				break;
			}
			return success;
		}

		bool LightComponentOperation( Light l, string[] parameters )
		{
			bool success = true;
			// Except for toggle, each verb reads parameters[1]. "+" and "-" step by 0.1 for bias,
			// normal bias and near plane, by 0.25 for shadow strength, by 1 for range and
			// intensity, and by 20 for spot angle. Any other text is parsed as the new value, and
			// unparsable text sets 0.
			switch( parameters[0] )
			{
			case "toggle":
				l.enabled = !l.enabled;
				break;
			case "shadow":
				// A word other than soft, hard or none turns shadows off.
				LightShadows type = LightShadows.None;
				if( parameters[1] == "soft" )
				{
					type = LightShadows.Soft;	
				}else if( parameters[1] == "hard" )
				{
					type = LightShadows.Hard;    
				}else if( parameters[1] == "none" )
				{
					type = LightShadows.None;    
				}
				l.shadows = type;
				break; 

			case "bias":
				if( parameters[1] == "+" )
				{
					l.shadowBias += 0.1f;
				}else if( parameters[1] == "-" )
				{
					l.shadowBias -= 0.1f;
				}else
				{
					float bias = 0;
					float.TryParse( parameters[1], out bias );
					l.shadowBias = bias;
				}	
				break; 

			case "normbias":
				if( parameters[1] == "+" )
				{
					l.shadowNormalBias += 0.1f;
				}else if( parameters[1] == "-" )
				{
					l.shadowNormalBias -= 0.1f;
				}else
				{
					float bias = 0;
					float.TryParse( parameters[1], out bias );
					l.shadowNormalBias = bias;
				}	
				break;	

			case "nearplane":
				if( parameters[1] == "+" )
				{
					l.shadowNearPlane += 0.1f;
				}else if( parameters[1] == "-" )
				{
					l.shadowNearPlane -= 0.1f;
				}else
				{
					float bias = 0;
					float.TryParse( parameters[1], out bias );
					l.shadowNearPlane = bias;
				}	
				break;	

			case "shadowstrength":
				if( parameters[1] == "+" )
				{
					l.shadowStrength += 0.25f;
				}else if( parameters[1] == "-" )
				{
					l.shadowStrength -= 0.25f;
				}else
				{
					float bias = 0;
					float.TryParse( parameters[1], out bias );
					l.shadowStrength = bias;
				}	
				break;	
			case "range":
				if( parameters[1] == "+" )
				{
					l.range++;
				}else if( parameters[1] == "-" )
				{
					l.range--;
				}else
				{
					float range = 0;
					float.TryParse( parameters[1], out range );
					l.range = range;
				}	
				break;

			case "spot_angle":
				if( parameters[1] == "+" )
				{
					l.spotAngle += 20;
				}else if( parameters[1] == "-" )
				{
					l.spotAngle -= 20;
				}else
				{
					float spotAngle = 0;
					float.TryParse( parameters[1], out spotAngle );
					l.spotAngle = spotAngle;
				}	
				break;

			case "intensity":
				if( parameters[1] == "+" )
				{
					l.intensity++;
				}else if( parameters[1] == "-" )
				{
					l.intensity--;
				}else
				{
					float intensity = 0;
					float.TryParse( parameters[1], out intensity );
					l.intensity = intensity;
				}
				break;
			default:
				success = false;
				break;
			}
			return success;
		}

		void MoveObjectForward( GameObject obj, Vector3 vec )
		{
			// Vector3.Scale multiplies forward by vec per component. With forward (0,0,1) and vec
			// (0,0,2) the object moves 2 along z, but vec (2,0,0) does not move it.
			var newPosition = obj.transform.position + Vector3.Scale( obj.transform.forward, vec );
			obj.transform.position = newPosition;
		}

		void SetObjectPosition( GameObject obj, Vector3 vec )
		{
			obj.transform.position = vec;
		}

		void RotateObject( GameObject obj, Vector3 vec )
		{
			obj.transform.Rotate( vec );
		}

		void SetObjectRotation( GameObject obj, Vector3 vec )
		{
			obj.transform.eulerAngles = vec;
		}

		void SetSpawner(string s)
		{
			// Expects "name,verb,x,y,z", where the first token is passed to GameObject.Find.
			string[] prms = s.Split(',');
			GameObject spawner = GameObject.Find( prms[0] );
			GenericObjectOperation( spawner, RemoveFirstItem( prms ) );
		}

		void SetCamera(string s)
		{
			// The camera needs no target token, so the whole text is the operation, such as
			// "setpos,0,1,-5".
			string[] prms = s.Split(',');
			GameObject cam = Engine.game.GetMainCamera().gameObject;
			GenericObjectOperation( cam, prms );
		}

 
		void SetLights(string s)
		{
			// Expects "index,verb,value"; an unparsable index falls back to light 0.
			string[] prms = s.Split(',');
			int lightIdx = 0;
			int.TryParse( prms[0], out lightIdx );

			var lights = Engine.world.SceneData.lights;
			var light = lights[ lightIdx];
			string[] parameters = RemoveFirstItem( prms );
			// Transform verbs are tried first, and light properties only when the verb is not one
			// of them.
			bool succeed = GenericObjectOperation( lights[ lightIdx ].gameObject, parameters );
			if( !succeed )
			{
				LightComponentOperation( light, parameters );
			}
		}
    }
} // namespace com.dalvalin.space
