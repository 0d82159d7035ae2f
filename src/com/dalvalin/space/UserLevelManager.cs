/*
 * Keeps the user level table read from Engine.GameData in Awake and shares it through a static
 * Instance. Lookups map a level number, list index or designValue to an entry, falling back to the
 * last entry when nothing matches. The GetProgress overloads chain these lookups to turn the
 * profile's designValue into a 0..1 fraction between the current and next entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    public class UserLevelManager : MonoBehaviour
    {
        public static UserLevelManager Instance;
        private List<UserLevelData> levelsList = new List<UserLevelData>();
        public List<UserLevelData> LevelsList
        {
            get
            {
                return levelsList;
            }
        }

        /// <summary>
        /// Computed lazily on first read while the cache is 0, so a table whose levels are all 0 or
        /// below is rescanned on every read.
        /// </summary>
        public int maxDefinedLevel
        {
            get
            {
                if (_maxDefinedLevel == 0)
                {
                    foreach (UserLevelData data in levelsList)
                    {
                        if (data.level > _maxDefinedLevel)
                        {
                            _maxDefinedLevel = data.level;
                        }
                    }
                }
                return _maxDefinedLevel;
            }
        }

        private int _maxDefinedLevel;

        void Awake()
        {
            // A second manager logs and leaves Instance on the first one; its own list stays
            // empty.
            if (Instance != null)
            {
                Debug.LogError("DUPLICATE MANAGER ERROR " + this);
                return;
            }
            Instance = this;
            levelsList = Engine.GameData.userLevels;
        }

        public UserLevelData GetLevelFromIndex(int i)
        {
            // Indexes past the end clamp to the last entry, so asking for the entry after the top
            // level returns the top level again.
            if (i < levelsList.Count)
                return levelsList[i];
            else
                return levelsList[levelsList.Count - 1];
        }

        public UserLevelData GetLevelFromDesignValue(int designValue)
        {
            for (int i = 0; i < levelsList.Count; i++)
            {
                if (designValue < levelsList[i].designValue)
                {
                    return levelsList[i - 1];
                }
            }
            return levelsList[levelsList.Count - 1];
        }

        /// <summary>
        /// Returns the index just before the first entry whose designValue exceeds the value, e.g.
        /// designValues 0, 100, 250 and 120 give 1, and 300 gives 2. A value below the first entry
        /// gives -1.
        /// </summary>
        public int GetLevelIndex(long designValue)
        {
            for (int i = 0; i < levelsList.Count; i++)
            {
                if (designValue < levelsList[i].designValue)
                {
                    return i - 1;
                }
            }
            return levelsList.Count - 1;
        }

        public UserLevelData FindLevel(int level)
        {
            for (int i = 0; i < levelsList.Count; i++)
            {
                if (level == levelsList[i].level)
                {
                    return levelsList[i];
                }
            }
            return levelsList[levelsList.Count - 1];
        }

        public int FindLevelIndex(int level)
        {
            for (int i = 0; i < levelsList.Count; i++)
            {
                if (level == levelsList[i].level)
                {
                    return i;
                }
            }
            return levelsList.Count - 1;
        }

        void OnDestroy()
        {
            // Only the registered instance clears the static, so destroying a duplicate leaves the
            // live manager in place.
            if (Instance == this)
                Instance = null;
        }

        public float GetProgress(int value)
        {
            int currentIndex = GetLevelIndex(UserManager.MyProfile.designValue); // it returns the index of the maximum level that unlocked for this designValue

            UserLevelData currentLevelData = GetLevelFromIndex(currentIndex);
            UserLevelData nextLevelData = GetLevelFromIndex(currentIndex + 1);
            
            return GetProgress(value, currentLevelData, nextLevelData);
        }

        public float GetProgress(int value, UserLevelData previous, UserLevelData next)
        {
            return GetProgress(value, previous.designValue, next.designValue);
        }

        public float GetProgress(int value, int previous, int next)
        {
            // E.g. previous 100, next 250, value 160 gives 60/150 = 0.4. Equal bounds, as at the
            // top level where next clamps to the same entry, return 1 instead of dividing by zero.
            int from = value - previous;
            int to = next - previous;
            if (to == 0)
                return 1f;
            else
                return Mathf.Clamp((float)from / (float)to, 0f, 1f);
        }
    }
}
