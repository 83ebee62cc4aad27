using System;
using Microsoft.Xna.Framework;

namespace SceneEditor.Elements
{
    public class Object
    {
        public string mObjectTypeName;
        public PrimitiveGroup mPrimitive;

        public void Load(string dirName, string fileName, string name)
        {
            throw new NotImplementedException("Level editor");
        }

        public TimeLine GetTimeline(string name)
        {
            throw new NotImplementedException("Level editor");
        }

        public AnimInstance GenerateAnimInstanceList(TimeLine timeline, int instanceIdx)
        {
            throw new NotImplementedException("Level editor");
        }

        public void UpdateAnimPose(TimeLine timeline, float time, ref AnimInstance anim)
        {
            throw new NotImplementedException("Level editor");
        }

        public void SimulateAnimInstanceList(TimeLine timeline, float time, ref AnimInstance anim)
        {
            throw new NotImplementedException("Level editor");
        }

        public void Draw(Matrix mat, bool b1, bool b2, AnimInstance anim)
        {
            throw new NotImplementedException("Level editor");
        }
    }
}
