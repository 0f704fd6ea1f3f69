/*
 * Declares shared static image and font handles, each built from a content path string. The
 * one-pixel texture starts null and is created later by Core.LoadContent.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    [AutoInitialize(AutoInitialize.eLoadBy.Launch, "", 1)]
    public static class imgs
    {
        public static Texture2D pixel;


        public static ImageAsset logoTop = new ImageAsset("base/UI/M");
        public static ImageAsset logoBottom = new ImageAsset("base/UI/W");
        public static ImageAsset MWtitle = new ImageAsset("base/UI/MelsaTec");
    }

    [AutoInitialize(AutoInitialize.eLoadBy.Launch, "", 1)]
    public static class font
    {

        public static ScaledFont mediumBold = new ScaledFont("base/font/medium bold");
        public static ScaledFont normal = new ScaledFont("base/font/normal text");

        public static ScaledFont smaller = new ScaledFont("base/font/smaller");

        public static ScaledFont popupTitle = new ScaledFont("base/font/normal bold");

        /// <summary>
        /// These reuse the values of smaller and normal, which are already set because static field
        /// initializers run in declaration order.
        /// </summary>
        public static ScaledFont tooltip = smaller;
        public static ScaledFont buttonLabel = normal;

        public static void Init() { }
    }
}
