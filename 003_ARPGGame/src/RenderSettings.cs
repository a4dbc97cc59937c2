/*
 * Groups graphics options in one value type: an int shadow quality, a float curvature amount, and
 * bool toggles for effects, post-processing, texts and shader and FBO support.
 */
using DortaZa;

namespace ARPGGame
{
    public struct RenderSettings
    {
        public int ShadowQuality;
        public bool AmbientOcclusion, Glow, Lighting, TileBorders, Bloom;
        public bool PostPhosphor, PostCurvature;
        public float PostCurvatureAmount;
        public bool PickupTexts, DamageTexts;
        public bool PostBloom, LetterBox;
        public bool ShaderSupport, FBOSupport;
        public bool TextureCombining;
    }
}
