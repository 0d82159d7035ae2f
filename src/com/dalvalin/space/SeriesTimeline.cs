using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// One marker per challenge of a series, in order, with the given challenge's marker in the
    /// series' selected colour and the rest in its base colour.
    /// </summary>
    public class SeriesTimeline : MonoBehaviour
    {
        public Image markerPrefab;

        private List<Image> markers = new List<Image>();

        public void SetData(SeriesData series, int challengeId)
        {
            // Markers are only added; those beyond the series length are hidden.
            while (markers.Count < series.challengeIds.Count)
            {
                markers.Add(transform.AddChild(markerPrefab.gameObject).GetComponent<Image>());
            }

            for (int i = 0; i < markers.Count; i++)
            {
                bool used = i < series.challengeIds.Count;
                markers[i].gameObject.SetActive(used);
                if (used)
                {
                    markers[i].color = series.challengeIds[i] == challengeId ? series.selectedColor : series.baseColor;
                }
            }
        }
    }
}
