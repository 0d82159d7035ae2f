/*
 * Data shapes for a level description. Maya-side entries store position, rotation and every
 * placement setting as strings, while Unity-side lights and scene lighting use numbers. BaseLevel
 * holds the camera, spawners and invisible objects shared by both level forms. LevelData adds
 * Unity lights and scene lighting info, and TemporaryLevelData adds Maya lights instead. Only
 * MayaSpawner has behaviour: a debug dump and a field-by-field copy.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Name plus position and rotation components, each kept as an unparsed string.
    /// </summary>
    public class MayaBase
    {
        public string name;
        public string xPos;
        public string yPos;
        public string zPos;
        public string xRot;
        public string yRot;
        public string zRot;
    }

    /// <summary>
    /// Placement settings for one spawner. Numeric values are strings that a consumer must parse,
    /// while the three axis constraints, shadow casting and isRequired are already booleans.
    /// </summary>
    public class MayaSpawner : MayaBase
    {
        public string type;
        public string xSize;
        public string ySize;
        public string zSize;
        public string alignTo;
        public string xLocalPivot;
        public string yLocalPivot;
        public string zLocalPivot;
        public string xExtAlignPivot;
        public string yExtAlignPivot;
        public string zExtAlignPivot;
        public string xSelfAlignPivot;
        public string ySelfAlignPivot;
        public string zSelfAlignPivot;
        public string xPadding;
        public string yPadding;
        public string zPadding;
        public string stackTo;
        public string xIconPos;
        public string yIconPos;
        public string zIconPos;
        public bool xConstraint;
        public bool yConstraint;
        public bool zConstraint;
        /// <summary>
        /// Defaults to true, so a spawner casts shadows unless its data sets false.
        /// </summary>
        public bool castShadows = true;
        public string autoLoad;
	    public string categoryName;
		public string categoryIcon;
	    public string groupName;
	    public bool isRequired;

        /// <summary>
        /// Logs only name, type and the placement groups. Icon position, constraints, shadows,
        /// autoLoad and the category and group fields are left out. The first entry follows
        /// "Spawner Info: " on the same line.
        /// </summary>
        public void ShowInfo()
        {
            StringBuilder info = new StringBuilder( "Spawner Info: " );
            info.AppendLine( "Name : " + name );
            info.AppendLine( "Type : " + type );
            info.AppendLine( "Position : (" + xPos + " , " + yPos + " , " + zPos + ")" );
            info.AppendLine( "Rotation : (" + xRot + " , " + yRot + " , " + zRot + ")" );
            info.AppendLine( "Size : (" + xSize + " , " + ySize + " , " + zSize + ")" );
            info.AppendLine( "AlignTo : " + alignTo );
            info.AppendLine( "Local Pivot : (" + xLocalPivot + " , " + yLocalPivot + " , " + zLocalPivot + ")" );
            info.AppendLine( "Ext  Align : (" + xExtAlignPivot + " , " + yExtAlignPivot + " , " + zExtAlignPivot + ")" );
            info.AppendLine( "Self Align : (" + xSelfAlignPivot + " , " + ySelfAlignPivot + " , " + zSelfAlignPivot + ")" );
            info.AppendLine( "Padding : (" + xPadding + " , " + yPadding + " , " + zPadding + ")" );
            info.AppendLine( "Stack to : " + stackTo );

            Debug.Log( info.ToString() );
        }

        /// <summary>
        /// Copies every field of the given spawner onto this one, overwriting all values; any new
        /// field must be added here or it will not be copied.
        /// </summary>
        public void Initialize(MayaSpawner spawner)
        {
            name = spawner.name;
            type = spawner.type;
            xPos = spawner.xPos;
            yPos = spawner.yPos;
            zPos = spawner.zPos;
            xRot = spawner.xRot;
            yRot = spawner.yRot;
            zRot = spawner.zRot;
            xSize = spawner.xSize;
            ySize = spawner.ySize;
            zSize = spawner.zSize;
            alignTo = spawner.alignTo;
            xLocalPivot = spawner.xLocalPivot;
            yLocalPivot = spawner.yLocalPivot;
            zLocalPivot = spawner.zLocalPivot;
            xExtAlignPivot = spawner.xExtAlignPivot;
            yExtAlignPivot = spawner.yExtAlignPivot;
            zExtAlignPivot = spawner.zExtAlignPivot;
            xSelfAlignPivot = spawner.xSelfAlignPivot;
            ySelfAlignPivot = spawner.ySelfAlignPivot;
            zSelfAlignPivot = spawner.zSelfAlignPivot;
            xPadding = spawner.xPadding;
            yPadding = spawner.yPadding;
            zPadding = spawner.zPadding;
            stackTo = spawner.stackTo;
            xIconPos = spawner.xIconPos;
            yIconPos = spawner.yIconPos;
            zIconPos = spawner.zIconPos;
            xConstraint = spawner.xConstraint;
            yConstraint = spawner.yConstraint;
            zConstraint = spawner.zConstraint;
            castShadows = spawner.castShadows;
            autoLoad = spawner.autoLoad;
	        categoryName = spawner.categoryName;
			categoryIcon = spawner.categoryIcon;
			groupName = spawner.groupName;
	        isRequired = spawner.isRequired;
        }
    }

    public class MayaCamera : MayaBase
    {
        public string fov;
    }

    public class MayaLight : MayaBase
    {
        public string type;
    }

    public class MayaInvisibleObject : MayaBase
    {
    }

    /// <summary>
    /// A plain reference type with four float channels, separate from UnityEngine.Color.
    /// </summary>
    public class UnityColor
    {
        public float r, g, b, a;

        public UnityColor(float _r, float _g, float _b, float _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }
    }

    /// <summary>
    /// Light settings already in numeric form; shadowBias and shadowNearPlane start at 0.05 and 2
    /// rather than 0 when the data does not set them.
    /// </summary>
    public class UnityLight
    {
        public string name;
        public string type;
        public float xPos;
        public float yPos;
        public float zPos;
        public float xRot;
        public float yRot;
        public float zRot;
        public float range;
        public float spotAngle;
        public UnityColor color;
        public float intensity;
        public float bounceIntensity;
        public string shadowType;
        public float shadowStrength;
        public float shadowNormalBias;
        public float shadowBias = 0.05f;
        public float shadowNearPlane = 2.0f;
    }

    public class UnitySceneLightingInfo
    {
        public float ambientIntensity;
        public float reflectionIntensity;
        public int reflectionBounces;
        public float shCoefficientScale;
        public bool useBloom;
        public float bloomIntensity;
        public Vector2 lenseTilt;
        /// <summary>
        /// These two start at -1 while every other field here starts at 0 or false.
        /// </summary>
        public float mainShadowIntensity = -1;
        public float addShadowIntensities = -1;
    }

    public class BaseLevel
    {
        /// <summary>
        /// Shared by both level forms; the subclasses differ only in how they describe lights.
        /// </summary>
        public MayaCamera camera;
        public List<MayaSpawner> spawners;
        public List<MayaInvisibleObject> invisibles;
    }

    /// <summary>
    /// Holds lights and scene lighting as numeric Unity values.
    /// </summary>
    public class LevelData : BaseLevel
    {
        public List<UnityLight> unityLights;
        public UnitySceneLightingInfo lightInfo;
    }

    public class TemporaryLevelData : BaseLevel
    {
        /// <summary>
        /// Holds lights in the string-based Maya form, without scene lighting info.
        /// </summary>
        public List<MayaLight> lights;
    }
} // namespace com.dalvalin.space
