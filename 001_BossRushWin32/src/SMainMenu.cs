/*
 * Holds a title image and five sound asset handles as static fields, created by their initializers
 * from the given paths. Init has an empty body, and the class carries GameLib's AutoInitialize
 * attribute.
 */
using GameLib;

namespace BossRushWin32
{
    [AutoInitialize(AutoInitialize.eLoadBy.Manifest, "", AutoInitialize.eLoadPriority.Elevated)]
    static class SMainMenu
    {
        public static void Init()
        {
        }

        public static ImageAsset imgTitle = new ImageAsset("UI/title");
        public static SoundAsset sndBzzt = new SoundAsset("sound/bzzt");
        public static SoundAsset sndFail = new SoundAsset("sound/fail");
        public static SoundAsset sndLaunch = new SoundAsset("sound/freeze");
        public static SoundAsset sndMove = new SoundAsset("sound/menu");
        public static SoundAsset sndNavigate = new SoundAsset("sound/whoosh");
    }
}
