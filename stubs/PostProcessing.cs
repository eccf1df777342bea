// Stand-in for Unity's post-processing package: the profile asset, empty (nothing is drawn).
namespace UnityEngine.PostProcessing
{
    public class PostProcessingProfile : ScriptableObject { }
}
