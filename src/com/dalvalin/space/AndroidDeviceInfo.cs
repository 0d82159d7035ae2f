/*
 * Android version of DeviceInfo. It picks a deferred rendering path from the GPU shader level, and
 * it checks or requests one fixed list of runtime permissions through EtceteraAndroid.
 * HasEnoughPermissions and RequestPermissions read the same array, so a permission added there is
 * both checked and requested.
 */
using Prime31;
using UnityEngine;

namespace com.dalvalin.space
{
    public class AndroidDeviceInfo : DeviceInfo
    {
        private readonly string[] permissions = new string[] {
            "android.permission.ACCESS_NETWORK_STATE",
            "android.permission.WRITE_EXTERNAL_STORAGE",
            "android.permission.READ_EXTERNAL_STORAGE"
        };

        public AndroidDeviceInfo()
        {
        }

        public override void Init()
        {
            base.Init();
        }

        public override void Deinit()
        {
        }

        public override RenderingPath GetRenderingPath()
        {
            if (!SupportsOpenGLES3())
            {
                return RenderingPath.DeferredLighting;
            }

            return RenderingPath.DeferredShading;
        }

        public override bool HasEnoughPermissions()
        {
            bool hasEnoughPermissions = true;
            foreach (string permission in permissions)
            {
                // The &= keeps the result true only if every listed permission is granted, and the
                // loop still queries each one.
                hasEnoughPermissions &= EtceteraAndroid.checkSelfPermission(permission);
            }
            return hasEnoughPermissions;
        }

        public override void RequestPermissions(int requestCode)
        {
            EtceteraAndroid.requestPermissions(permissions, requestCode);
        }

        private bool SupportsOpenGLES3()
        {
            // A graphicsShaderLevel of 30 or more counts as OpenGL ES 3 support; a lower level
            // makes GetRenderingPath fall back to DeferredLighting.
            return SystemInfo.graphicsShaderLevel >= 30;
        }
    }
}
