/*
 * Picks a graphics quality tier for a device from its GPU vendor and renderer strings, CPU core
 * count, screen size and GLES version. detectQualitySetting sends the device to one family method
 * by substring match. That method matches renderer substrings in order, then maps the core count
 * to a tier through estimateTierByCores. Results are Quality objects; isFallback is set when the
 * tier was estimated rather than matched exactly. The class holds no state.
 */
using System;
using UnityEngine;

internal class DeviceQualitySetting {
    /// <summary>
    /// Immutable result; isFallback is true for unknown hardware and for core counts that fall
    /// between or outside the listed points.
    /// </summary>
    public class Quality {
        public readonly int tier;
        public readonly bool isFallback;

        public Quality(int tier) : this(tier, false) { }
        public Quality(int tier, bool fallback) {
            this.tier = tier;
            this.isFallback = fallback;
        }

        public override string ToString() {
            return string.Format("Quality[tier: {0}, isFallback: {1}]", tier, isFallback);
        }
    }

    /// <summary>
    /// Families are tried in this order and the first name found in either string wins, so a string
    /// naming two families takes the earlier branch. No match gives fallback tier 1. Only
    /// detectPowerVRQualitySetting and detectNvidiaQualitySetting read screenSize, and only the
    /// latter reads glesVersion.
    /// </summary>
    public static Quality detectQualitySetting(string gpuVendor, string renderer, int cores, Vector2 screenSize, int glesVersion) {
        if (isGpuModel("PowerVR", gpuVendor, renderer)) {
            return detectPowerVRQualitySetting(renderer, cores, screenSize, glesVersion);
        } else if (isGpuModel("Adreno", gpuVendor, renderer)) {
            return detectAdrenoQualitySetting(renderer, cores, screenSize, glesVersion);
        } else if (isGpuModel("Mali", gpuVendor, renderer)) {
            return detectMaliQualitySetting(renderer, cores, screenSize, glesVersion);
        } else if (isGpuModel("NVIDIA Tegra", gpuVendor, renderer) || isGpuModel("ULP GeForce", gpuVendor, renderer)) {
            return detectNvidiaQualitySetting(renderer, cores, screenSize, glesVersion);
        } else if (isGpuModel("Vivante", gpuVendor, renderer)) {
            return detectVivanteQualitySettings(renderer, cores, screenSize, glesVersion);
        } else if (isGpuModel("VideoCore", gpuVendor, renderer)) {
            return detectVideoCoreQualitySettings(renderer, cores, screenSize, glesVersion);

        } else {
            return fallback(1);
        }
    }

    /// <summary>
    /// A single core always gives exact tier 0. In the first renderer group the screen decides: 4
    /// cores at 1920x1080 has maxDim 1920 &gt; 1800, giving tier 4. 2 cores at 1280x720 has 1280
    /// &gt; 1024, giving tier 3.
    /// </summary>
    private static Quality detectPowerVRQualitySetting(string renderer, int cores, Vector2 screenSize, int glesVersion) {
        if (cores == 1) {
            return tier(0);
        } else if (renderer.Contains("540") || renderer.Contains("544") || renderer.Contains("531")) {
            if (cores >= 4) {
                return maxDim(screenSize) > 1800 ? tier(4) : tier(3);
            } else {
                return maxDim(screenSize) > 1024 ? tier(3) : tier(2);
            }
        } else if (renderer.Contains("Rogue Han")) {
            return estimateTierByCores(cores, 4, tier(3));
        } else if (renderer.Contains("Rogue Hood")) {
            return estimateTierByCores(cores, 4, tier(3));
        } else if (renderer.Contains("G6200")) {
            return estimateTierByCores(cores, 4, tier(3), 8, tier(5));
        } else if (renderer.Contains("G6430")) {
            // A shorter side above 1080 and at most 1200, such as 1920x1200, lowers the 4-core
            // point from tier 5 to 3.
            if (minDim(screenSize) > 1080 && minDim(screenSize) <= 1200) {
                return estimateTierByCores(cores, 4, tier(3));
            } else {
                return estimateTierByCores(cores, 4, tier(5));
            }
        } else {
            return fallback(2);
        }
    }

    /// <summary>
    /// The first substring that matches wins, so a renderer number appearing in several branches
    /// gets the earliest one. For the 4/6/8 group, 6 cores gives exact tier 5, 2 cores gives
    /// fallback max(1, 5-1) = 4, and 10 cores gives fallback 5.
    /// </summary>
    private static Quality detectAdrenoQualitySetting(string renderer, int cores, Vector2 screenSize, int glesVersion) {
        if (cores == 1) {
            return tier(1);
        } else if (renderer.Contains("225") || renderer.Contains("220") || renderer.Contains("305")) {
            return estimateTierByCores(cores, 2, tier(2), 4, tier(2));
        } else if (renderer.Contains("320")) {
            return estimateTierByCores(cores, 2, tier(2), 4, tier(4));
        } else if (renderer.Contains("330") || renderer.Contains("405") || renderer.Contains("418") || renderer.Contains("420") ||
            renderer.Contains("430") || renderer.Contains("510")) {
            return estimateTierByCores(cores, 4, tier(5), 6, tier(5), 8, tier(5));
        } else if (renderer.Contains("530")) {
            return estimateTierByCores(cores, 4, tier(6), 8, tier(6));
        } else if (renderer.Contains("306")) {
            return estimateTierByCores(cores, 4, tier(3));
        } else if (renderer.Contains("304")) {
            return estimateTierByCores(cores, 4, tier(3));
        } else if (renderer.Contains("203")) {
            return estimateTierByCores(cores, 4, tier(1));
        } else {
            return fallback(2);
        }
    }

    /// <summary>
    /// There is no single-core shortcut here, so every core count goes through estimateTierByCores.
    /// </summary>
    private static Quality detectMaliQualitySetting(string renderer, int cores, Vector2 screenSize, int glesVersion) {
        if (renderer.Contains("400")) {
            return estimateTierByCores(cores, 2, tier(2), 4, tier(4));
        } else if (renderer.Contains("604")) {
            return estimateTierByCores(cores, 2, tier(4));
        } else if (renderer.Contains("628")) {
            return estimateTierByCores(cores, 4, tier(4), 8, tier(5));
        } else if (renderer.Contains("760") || renderer.Contains("860")) {
            return estimateTierByCores(cores, 8, tier(5));
        } else if (renderer.Contains("880")) {
            return estimateTierByCores(cores, 4, tier(5), 8, tier(6));
        } else if (renderer.Contains("624")) {
            return estimateTierByCores(cores, 6, tier(4));
        } else if (renderer.Contains("450")) {
            return estimateTierByCores(cores, 4, tier(3), 8, tier(3));
        } else if (renderer.Contains("720")) {
            return estimateTierByCores(cores, 4, tier(2), 8, tier(4));
        } else if (renderer.Contains("830")) {
            return estimateTierByCores(cores, 8, tier(4));
        } else {
            return fallback(2);
        }
    }

    private static Quality detectNvidiaQualitySetting(string renderer, int cores, Vector2 screenSize, int glesVersion) {
        // This must precede the plain K1 test, because any renderer containing K1-64 also contains
        // K1. GLES 3 or higher takes the next branch whatever the renderer.
        if (renderer.Contains("K1-64")) {
            return estimateTierByCores(cores, 2, tier(6));
        } else if (renderer.Contains("K1") || glesVersion >= 3) {
            return estimateTierByCores(cores, 2, tier(5), 4, tier(6));
        } else if (cores >= 2) {
            // Larger screens get the lower tier. With 2 cores, 1280x800 gives tier 1 and 1024x600
            // gives tier 2. With 3 cores the count falls between points, giving fallback min(1, 4)
            // = 1.
            Quality detailMobile2 = maxDim(screenSize) > 1024 ? tier(1) : tier(2);
            return estimateTierByCores(cores, 2, detailMobile2, 4, tier(4));
        } else {
            return fallback(2);
        }
    }

    private static Quality detectVivanteQualitySettings(string renderer, int cores, Vector2 screenSize, int glesVersion) {
        if (renderer.Contains("GC1000") || renderer.Contains("GC2000")) {
            return estimateTierByCores(cores, 2, tier(1), 4, tier(1));
        } else if (renderer.Contains("GC7000UL")) {
            return estimateTierByCores(cores, 4, tier(2));
        } else {
            return fallback(1);
        }
    }

    private static Quality detectVideoCoreQualitySettings(string renderer, int cores, Vector2 screenSize, int glesVersion) {
        if (renderer.Contains("IV HW")) {
            return estimateTierByCores(cores, 2, tier(2));
        } else {
            return fallback(1);
        }
    }


    private static Quality tier(int tier) {
        return new DeviceQualitySetting.Quality(tier);
    }

    private static DeviceQualitySetting.Quality fallback(int tier) {
        return new DeviceQualitySetting.Quality(tier, true);
    }

    /**
     * @return larger dimension of provided size, which are swapped on portrait devices
     */
    private static int maxDim(Vector2 size) {
        // The cast truncates, so a side of 1800.9 compares as 1800.
        return (int)Math.Max(size.x, size.y);
    }

    /**
     * @return shorter dimension of provided size, which are swapped on portrait devices
     */
    private static int minDim(Vector2 size) {
        return (int)Math.Min(size.x, size.y);
    }

    /**
     * Most vendors not only produce GPUs - they have licensed some
     * to other vendors. Therefore even if gpuVendor is telling us
     * this isn't a Qualcomm Adreno chip, the renderer name might
     * disagree.
     */
    private static bool isGpuModel(string expectedVendor, string gpuVendor, string renderer) {
        // Contains is a case-sensitive ordinal test. Both strings must be non-null, or it throws.
        return gpuVendor.Contains(expectedVendor) || renderer.Contains(expectedVendor);
    }

    /// <summary>
    /// points alternates int core counts and Quality values in ascending core order. An odd length
    /// or a wrong type throws at the casts. Each point below cores becomes closestLower. An exact
    /// count returns that point's Quality unchanged. A count below the first point gives fallback
    /// one tier lower, but never below 1. Between two points with equal tiers, that tier is
    /// returned as exact; otherwise the lower tier is returned as fallback.
    /// </summary>
    private static DeviceQualitySetting.Quality estimateTierByCores(int cores, params object[] points) {
        int lowestKnownTier = 1;
        DeviceQualitySetting.Quality closestLower = null;
        for (int i = 0; i < points.Length; i += 2) {
            int pointCores = (int)points[i];
            Quality pointTier = (DeviceQualitySetting.Quality)points[i + 1];

            // Example with (4, tier 3, 8, tier 5): 6 cores records tier 3, then meets 8 and
            // returns fallback min(3, 5) = 3. 2 cores returns fallback max(1, 2) = 2. 10 cores
            // passes both points.
            if (cores > pointCores) {
                closestLower = pointTier;
            } else if (cores == pointCores) {
                return pointTier;
            } else if (closestLower == null) {
                return fallback(Math.Max(lowestKnownTier, pointTier.tier - 1));
            } else if (closestLower.tier == pointTier.tier) {
                return pointTier;
            } else {
                return fallback(Math.Min(closestLower.tier, pointTier.tier));
            }
        }
        // Reached when cores exceeds every point, giving the last tier as fallback, or when points
        // is empty, giving fallback 1.
        return fallback(closestLower != null ? closestLower.tier : lowestKnownTier);
    }
}
