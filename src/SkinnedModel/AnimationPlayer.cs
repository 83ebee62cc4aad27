namespace SkinnedModel
{
    public class AnimationPlayer
    {
    }
}
