using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    public class AnimationPlayer
    {
        public Matrix[] GetSkinTransforms()
        {
            throw new NotImplementedException("Art manager, models and animation");
        }

        public bool IsAnimFinished()
        {
            throw new NotImplementedException("Art manager, models and animation");
        }

        public void StopAnimation()
        {
            throw new NotImplementedException("Art manager, models and animation");
        }
    }
}
