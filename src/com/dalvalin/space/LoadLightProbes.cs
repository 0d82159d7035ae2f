using System;
using System.Globalization;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Sits on the "Light Probe Group". Holds the level's spherical harmonics coefficients, a list
    /// of numbers, and gives the probes those coefficients times mCoefficientScale.
    /// </summary>
    public class LoadLightProbes : MonoBehaviour
    {
        /// <summary>
        /// The coefficients the probes light the room with.
        /// </summary>
        public float[] coefficients = new float[0];

        private float[] mLevelCoefficients = new float[0];
        private float mScale;

        public float mCoefficientScale
        {
            get { return mScale; }
            set
            {
                mScale = value;
                RestoreSHData();
            }
        }

        public void SetLevelSHData(string sh, float scale)
        {
            mLevelCoefficients = Array.ConvertAll(sh.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
                                                  s => float.Parse(s, CultureInfo.InvariantCulture));
            mCoefficientScale = scale;
        }

        /// <summary>
        /// Zeroes the probes, so they add no light.
        /// </summary>
        public void ResetSHCoefficients()
        {
            coefficients = new float[mLevelCoefficients.Length];
        }

        public void RestoreSHData()
        {
            coefficients = Array.ConvertAll(mLevelCoefficients, c => c * mScale);
        }
    }
}
