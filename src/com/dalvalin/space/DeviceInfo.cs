/*
 * Picks texture sizes and downsample steps from the device's RAM tier and screen-width tier. Init
 * reads system memory and screen width and must run first, because until then the RAM tier is the
 * enum default, VeryLow. Size getters pick from Constants lists either by stepping back from the
 * last entry or by finding the first entry that covers a requested size. ForceLoadInMaxRes makes
 * them return the last entry and the item downsample 0. Each getter also caches its answer in a
 * field.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    public class DeviceInfo
    {
        protected enum DeviceRamAmount
        {
            VeryLow,
            Low,
            Medium,
            High,
            VeryHigh
        }
        protected enum DeviceScreenQuality
        {
            Low,
            Medium,
            High
        }

        /// <summary>
        /// Item texture downsample steps per RAM tier. GetItemTextureDownsampleAmount combines them
        /// with the screen table by taking the larger step.
        /// </summary>
        private readonly Dictionary<DeviceRamAmount, int> mRamToItemDownResDict = new Dictionary<DeviceRamAmount, int>
        {
            {DeviceRamAmount.VeryLow, 3},
            {DeviceRamAmount.Low, 3},
            {DeviceRamAmount.Medium, 2},
            {DeviceRamAmount.High, 1},
            {DeviceRamAmount.VeryHigh, 0}
        };
        /// <summary>
        /// Skybox steps per RAM tier, used as the downsample argument of GetDownsampledSize.
        /// </summary>
        private readonly Dictionary<DeviceRamAmount, int> mRamToSkyboxDownResDict = new Dictionary<DeviceRamAmount, int>
        {
            {DeviceRamAmount.VeryLow, 2},
            {DeviceRamAmount.Low, 2},
            {DeviceRamAmount.Medium, 1},
            {DeviceRamAmount.High, 0},
            {DeviceRamAmount.VeryHigh, 0}
        };
        private readonly Dictionary<DeviceScreenQuality, int> mScreenToItemDownResDict = new Dictionary<DeviceScreenQuality, int>
        {
            {DeviceScreenQuality.Low, 3},
            {DeviceScreenQuality.Medium, 2},
            {DeviceScreenQuality.High, 1}
        };

        protected int mDeviceRam;
        protected DeviceRamAmount mDeviceRamAmount;
        protected DeviceScreenQuality mDeviceScreenQuality;

        /// <summary>
        /// -1 until GetItemTextureDownsampleAmount has run; ReduceItemTextureSize and
        /// IncrementItemTextureSize then keep it within 0 to 3.
        /// </summary>
        protected int mItemDownsampleAmount = -1;
        private int mBackgroundImageSize = -1;
        private int mSkyboxImageSize = -1;
        private int mChallengeFeedImageSize = -1;

        private bool mForceMaxResolution = false;

        public virtual void Init()
        {
            mDeviceRam = SystemInfo.systemMemorySize;
            mDeviceRamAmount = GetRamAmount();
            mDeviceScreenQuality = GetScreenQuality();
        }

        public virtual void Deinit()
        {
        }

        /// <summary>
        /// Virtual default that subclasses can override.
        /// </summary>
        public virtual RenderingPath GetRenderingPath()
        {
            return RenderingPath.DeferredShading;
        }

        /// <summary>
        /// Raises the step by one, up to 3. The next GetItemTextureDownsampleAmount call recomputes
        /// the value from the tables and discards this adjustment.
        /// </summary>
        public void ReduceItemTextureSize()
        {
            if (mItemDownsampleAmount < 3)
            {
                mItemDownsampleAmount++;
            }
        }

        public void IncrementItemTextureSize()
        {
            if (mItemDownsampleAmount > 0)
            {
                mItemDownsampleAmount--;
            }
        }

        public virtual int GetChallengeFeedImageSize(int texSize)
        {
            mChallengeFeedImageSize = mForceMaxResolution ? Constants.CHALLENGE_FEED_IMAGE_SIZES[Constants.CHALLENGE_FEED_IMAGE_SIZES.Length - 1] : GetImageSize(Constants.CHALLENGE_FEED_IMAGE_SIZES, texSize);
            return mChallengeFeedImageSize;
        }

        public virtual int GetChallengeBackgroundImageSize()
        {
            // Sizes against screen width with a 1.25 stretch, so an entry qualifies once it is at
            // least 80% of the width. A width of 800 needs an entry of 640 or more.
            mBackgroundImageSize = mForceMaxResolution ? Constants.CHALLENGE_BACKGROUND_SIZES[Constants.CHALLENGE_BACKGROUND_SIZES.Length - 1] : GetImageSize(Constants.CHALLENGE_BACKGROUND_SIZES, Screen.width, 1.25f);
            return mBackgroundImageSize;
        }

        public virtual int GetChallengeSkyboxTextureSize()
        {
            int downsample = 0;
            mRamToSkyboxDownResDict.TryGetValue(mDeviceRamAmount, out downsample);
            mSkyboxImageSize = mForceMaxResolution ? Constants.CHALLENGE_SKYBOX_SIZES[Constants.CHALLENGE_SKYBOX_SIZES.Length - 1] : GetDownsampledSize(Constants.CHALLENGE_SKYBOX_SIZES, downsample);
            return mSkyboxImageSize;
        }

        public virtual int GetItemTextureDownsampleAmount()
        {
            if (mForceMaxResolution)
            {
                mItemDownsampleAmount = 0;
                return mItemDownsampleAmount;
            }

            int ramDownsampleAmount = 0;
            int screenDownsampleAmount = 0;
            mRamToItemDownResDict.TryGetValue(mDeviceRamAmount, out ramDownsampleAmount);
            mScreenToItemDownResDict.TryGetValue(mDeviceScreenQuality, out screenDownsampleAmount);
            // For example, High RAM (step 1) on a Low-quality screen (step 3) gives 3.
            mItemDownsampleAmount = Mathf.Max(ramDownsampleAmount, screenDownsampleAmount);
            return mItemDownsampleAmount;
        }

        public virtual bool HasEnoughPermissions()
        {
            return true;
        }

        public virtual void RequestPermissions(int requestCode)
        {
            // The base version only shows a message popup; requestCode is not used here.
            PopupManager.Instance.Message("INSUFFICIENT PERMISSIONS", string.Empty, "Design Home needs permission to read and write from this device to use this feature.");
        }

        public string GetRamQuality()
        {
            return mDeviceRamAmount.ToString();
        }

        public string GetScreenQualityString()
        {
            return mDeviceScreenQuality.ToString();
        }

        public void ForceLoadInMaxRes()
        {
            mForceMaxResolution = true;
        }

        #region protected

        protected int GetDownsampledSize(int[] list, int downsample)
        {
            // Counts back from the end: with four entries and downsample 2 the index is 1. A step
            // larger than the list clamps to the first entry.
            int index = list.Length - downsample - 1;
            if (index < 0)
            {
                index = 0;
            }
            return list[index];
        }

        protected int GetImageSize(int[] list, int textureSize, float stretchFactor = 1)
        {
            // VeryLow RAM ignores the requested size and uses the configured index, default 0,
            // clamped into the list.
            if (mDeviceRamAmount == DeviceRamAmount.VeryLow)
            {
                //force lowest quality images for super low ram devices
                int lowestQualityIS = Util.GetInt(Engine.GameData.config, "LOWRAM_DEVICE_IMAGE_DOWNSAMPLE", 0);
                lowestQualityIS = Mathf.Clamp(lowestQualityIS, 0, list.Length - 1);
                return list[lowestQualityIS];
            }

            int size = list[list.Length - 1];
            // Picks the first entry that covers textureSize after stretching, and Low RAM takes
            // the entry before it. For {256, 512, 1024} and size 600 the pick is 1024, or 512 on
            // Low RAM. A size above every entry keeps the last one.
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] * stretchFactor >= textureSize)
                {
                    size = mDeviceRamAmount == DeviceRamAmount.Low && i > 0 ? list[i - 1] : list[i];
                    break;
                }
            }
            return size;
        }
        private DeviceRamAmount GetRamAmount()
        {
            // mDeviceRam is in megabytes, as SystemInfo.systemMemorySize reports it. For example,
            // 1536 falls in High, and exactly 2000 is also High because the test is strictly
            // greater.
            if (mDeviceRam > 2000)
            {
                return DeviceRamAmount.VeryHigh;
            }
            else if (mDeviceRam > 1530)
            {
                return DeviceRamAmount.High;
            }
            else if (mDeviceRam > 1000)
            {
                return DeviceRamAmount.Medium;
            }
            else if (mDeviceRam > 510)
            {
                return DeviceRamAmount.Low;
            }
            else
            {
                return DeviceRamAmount.VeryLow;
            }
        }

        private DeviceScreenQuality GetScreenQuality()
        {
            // The tolerance lets widths slightly under each threshold qualify: 1526 and above is
            // High, 740 to 1525 is Medium, and below 740 is Low.
            int range = 10;

            if (Screen.width >= 1536 - range)
            {
                return DeviceScreenQuality.High;
            }
            else if (Screen.width >= 750 - range)
            {
                return DeviceScreenQuality.Medium;
            }
            return DeviceScreenQuality.Low;
        }

        #endregion protected
    }
}
