/*
 * Holds a pair of floats, start and end, set by the constructor.
 */
using UnityEngine;

namespace com.dalvalin.space {
	internal class UIInfo {
		public float start;
		public float end;
		
		public UIInfo(float num1, float num2) {
			start = num1;
			end = num2;
		}
	}
}
