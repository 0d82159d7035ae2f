using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using com.dalvalin.space;

namespace com.dalvalin.space
{
	public class SpawnerToolOption : MonoBehaviour 
	{
		public Image bgImage;
		public Text buttonText;
		public Animator animator;
		public SpawnerTool spawnerTool;
		public Color buttonColor;
		public Button button;
		
		void Awake()
		{
			// Overwrites any inspector value with the nearest SpawnerTool up the hierarchy, so
			// options must be children of one.
			spawnerTool = GetComponentInParent<SpawnerTool>();
			button = GetComponent<Button>();
		}

		// Set button data. Size is the size of the buttons according to icon radius.
		public virtual void SetData(Vector3 position, string text, float size)
		{	
			// Resets the text and colours on every show, so subclasses call this first and
			// override afterwards. size sets both width and height.
			transform.localPosition = position;
			buttonText.text = text;
			bgImage.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
			buttonText.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
			bgImage.color = buttonColor;
			buttonText.color = Color.white;
			animator.SetTrigger("Tapped");
		}

		// script that runs when tapped
		public virtual void OnTapped()
		{
			// Every tap re-enables the tool's save buttons.
			animator.SetTrigger("Tapped");
			spawnerTool.OnOptionTapped();
		}

		/// <summary>
		/// Saves the spawner data.
		/// </summary>
		/// <param name="challengeId">Challenge identifier.</param>
		/// <param name="std">Std.</param>
		protected void SaveSpawnerData(int challengeId, SpawnerToolData std) 
		{
			//if same as cms, dont update local dict
			bool nameExists = false;
			// Keeps at most one entry per spawner name. A state matching the spawner's original
			// removes the entry, and any other state replaces it in place. A name not yet listed
			// is appended even when it matches the original.
			List<SpawnerToolData> stdList = spawnerTool.spawnerDataList;
			for(int i=0; i<stdList.Count; i++)
			{
				if(stdList[i].spawnerName == std.spawnerName)
				{
					nameExists = true;
					if(spawnerTool.currentIcon.Spawner.IsTheSameAsOriginal(std))
					{
						spawnerTool.spawnerDataList.RemoveAt(i);
					}
					else
					{
						spawnerTool.spawnerDataList[i] = std;
					}
					break;
				}
			}
			if(!nameExists)
			{
				spawnerTool.spawnerDataList.Add(std);
			}
		}
	}
}
