/*
 * Name parts, folder names, size tables and build-service keys, shared by code that composes asset
 * file names and paths and talks to a build service. Everything here is a compile-time constant
 * except the size arrays.
 */
namespace com.dalvalin.space
{
    public static class Constants
    {
        /// <summary>
        /// These suffixes are joined to build file names. BG_POSTFIX and BACKGROUND_POSTFIX both
        /// hold "_bg", and SB_POSTFIX and SKYBOX_POSTFIX both hold "_sb", so names match whichever
        /// of a pair is used.
        /// </summary>
        public const string LEVEL_POSTFIX = "_level";
        public const string BG_POSTFIX = "_bg";
        public const string SH_POSTFIX = "_sh";
        public const string SB_POSTFIX = "_sb";
        public const string SHHDR_POSTFIX = "_shhdr";
        public const string MESH_POSTFIX = "_mesh";
        public const string REFLECTION_POSTFIX = "_ref";
        public const string JSON_EXTENSION = ".json";
        public const string SB_EXTENSION = ".";
        public const string OBJ_EXTENSION = ".obj";
        public const string REFLECTION_EXTENSION = ".exr";
        public const string CHALLENGE_PREFIX = "ch";
        public const string CHALLENGE_ID_PREFIX = "_c";
        public const string ROOMRENDER_PREFIX = "rr";
        /// <summary>
        /// ROOMRENDER_ID_PREFIX and ITEM_RESOLUTION_PREFIX share "_r", so the kind of file name
        /// decides what the marker means.
        /// </summary>
        public const string ROOMRENDER_ID_PREFIX = "_r";
        public const string VERSION_PREFIX = "_v";
        public const string SIZE_PREFIX = "_s";
        public const string FEED_POSTFIX = "_fd";
        public const string BACKGROUND_POSTFIX = "_bg";
        public const string SKYBOX_POSTFIX = "_sb";
        public const string CHALLENGE_FOLDER = "Challenges";
        public const string ROOMRENDER_FOLDER = "RoomRenders";

        // CMS related file locations - these are on the webserver
        public const string CMS_CHALLENGE_FOLDER = "challenges";
        public const string CMS_ROOMRENDER_FOLDER = "room_renders";
        public const string CMS_THUMBNAIL_FOLDER = "images";
        public const string CMS_CHALLENGE_BG_FOLDER = "bg";
        public const string CMS_CHALLENGE_FEED_FOLDER = "feed";
        public const string CMS_ITEM_FOLDER = "items";
        public const string CMS_OLD_THUMBNAIL_FOLDER = "thumbnails";

        /// <summary>
        /// Ends with a slash so that relative paths can be appended directly.
        /// </summary>
        public const string ASSET_URL = "http://assets-stage.example/";

        // ----------- ITEM ARCHIVE RELATED CONSTANTS ------------
        public const string ITEM_TEXTURE_PREFIX = "tex";
        /// <summary>
        /// Item prefixes name the asset kind. The "_" markers that follow tag each number in the
        /// name: group, resolution, version, size, texture, item and material.
        /// </summary>
        public const string ITEM_PREFAB_PREFIX = "prefab";
        public const string ITEM_MATERIAL_PREFIX = "mat";
        public const string ITEM_MESH_PREFIX = "mesh";
        public const string ITEM_THUMBNAIL_PREFIX = "tn";
        public const string ITEM_GROUP_ID_PREFIX = "_g";
        public const string ITEM_RESOLUTION_PREFIX = "_r";
        public const string ITEM_VERSION_PREFIX = "_v";
        public const string ITEM_SIZE_PREFIX = "_s";
        public const string ITEM_TEX_ID_PREFIX = "_t";
        public const string ITEM_ID_PREFIX = "_i";
        public const string ITEM_MAT_ID_PREFIX = "_m";

        public const string ITEM_THUMBNAIL_EXTENSION = ".png";
        public const string CHALLENGE_FEED_EXTENSION = ".jpg";

        /// <summary>
        /// Each table lists its sizes in ascending order. These arrays are static but not readonly,
        /// so a write to one changes it for every reader.
        /// </summary>
        public static int[] CHALLENGE_BACKGROUND_SIZES = { 256, 512, 1024, 2048 };
        public static int[] CHALLENGE_SKYBOX_SIZES = { 128, 256, 512 };
        public static int[] ITEM_TEXTURE_SIZES = { 32, 64, 128, 256, 512, 1024, 2048 };
        public static int[] CHALLENGE_FEED_IMAGE_SIZES = { 640, 750, 768, 1080, 1536, 2048 };
        public static int[] ITEM_THUMBNAIL_SIZES = { 128, 256, 512, 1024, 2048, 4096 };
        public static int[] ROOM_RENDER_SIZES = { 256, 512, 1024 };
        public static int[] SPONSOR_TAG_IMAGE_SIZES = { 128, 256, 512 };
        public static int[] SPONSOR_SIZES = { 256, 512, 1024 };
        public static int[] INBOX_IMAGE_SIZES = { 512, 1024 };

        /// <summary>
        /// MAX_SKYBOX_RES equals the largest entry of CHALLENGE_SKYBOX_SIZES.
        /// </summary>
        public const int MAX_SKYBOX_RES = 512;
        public const int MAX_REFLECTION_RES = 128;

        // Buildbot API Keys
        public const string SVN_RAW_CHALLENGES = "SVN_RAW_CHALLENGE_PATH";
        /// <summary>
        /// The values are lookup names rather than paths, and some differ from the constant's name
        /// (SVN_RAW_CHALLENGES holds "SVN_RAW_CHALLENGE_PATH"), so search by value.
        /// </summary>
        public const string SVN_APPROVED_CHALLENGES = "SVN_APPROVED_CHALLENGE_PATH";
        public const string SVN_APPROVED_ASSETS = "SVN_APPROVED_ASSETS_PATH";
        public const string SVN_APPROVED_THUMBNAILS = "SVN_APPROVED_THUMBNAILS_PATH";
        public const string SVN_APPROVED_CHALLENGES_FEED = "SVN_APPROVED_CHALLENGE_FEED";
        public const string TEMP_THUMBNAIL_PATH = "TEMP_THUMBNAIL_RENDER_PATH";
        public const string SVN_BUNDLE_DATA_PATH = "SVN_BUNDLE_DATA_PATH";
        public const string SVN_DATA_REPO_URL = "SVN_DATA_REPO_URL";
        public const string IMAGEMAGICK_PATH = "IMAGEMAGICK_PATH";
        public const string PYTHON_PATH = "PYTHON_PATH";
        public const string BUILD_MACHINE_API = "BUILD_MACHINE_API";
        
        // Buildbot Responses
        public enum BuildApiResponses
        {
            /// <summary>
            /// BUILD_NONE is 0, so it is the enum's default value.
            /// </summary>
            BUILD_NONE,
            BUILD_SUCCESS,
            BUILD_QUEUED,
            BUILD_STARTED,
            BUILD_SKIPPED,
            BUILD_FAIL,
            BUILD_CHECK
        }
        /// <summary>
        /// Challenges, rooms and assets each have a "Done" and an "Update" response string. The
        /// feed-image and item-group values have only an update form.
        /// </summary>
        public const string CHALLENGE_BUILD_SUCCESS_RESPONSE = "buildChallengesDone";
        public const string CHALLENGE_BUILD_UPDATE_RESPONSE = "buildChallengesUpdate";
        public const string ROOM_BUILD_SUCCESS_RESPONSE = "buildRoomsDone";
        public const string ROOM_BUILD_UPDATE_RESPONSE = "buildRoomsUpdate";
        public const string ASSET_BUILD_SUCCESS_RESPONSE = "buildAssetsDone";
        public const string ASSET_BUILD_UPDATE_RESPONSE = "buildAssetsUpdate";
        public const string FEEDIMAGE_RESIZE_UPDATE_RESPONSE = "resizeFeedImagesUpdate";
        public const string ITEM_GROUP_UPDATE = "updateItemGroup";
    }
}
