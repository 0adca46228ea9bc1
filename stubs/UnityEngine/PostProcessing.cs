// Stand-in for Unity's Post-Processing Stack v1 (UnityEngine.PostProcessing): only the bloom intensity is
// kept; nothing is rendered. Not Unity's code: written from the callers and the package's public API.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingProfile : Object
    {
        public BloomModel bloom { get; } = new BloomModel();
    }

    public class BloomModel
    {
        public Settings settings { get; set; }

        public struct BloomSettings
        {
            public float intensity;
        }

        public struct Settings
        {
            public BloomSettings bloom;
        }
    }
}
