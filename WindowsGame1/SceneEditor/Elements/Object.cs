/*
 * Builds a scene object that holds a type name and an empty primitive group, and keeps a small
 * animation state per instance. GenerateAnimInstanceList creates the AnimInstance that callers
 * then pass by ref to UpdateAnimPose or SimulateAnimInstanceList, and both of those read its
 * mMainAnimProgress, so an instance must come from GenerateAnimInstanceList first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SceneEditor.Elements
{
    /// <summary>
    /// A scene object loaded by ObjectManager: its type (directory) name and its primitive group.
    /// No primitives or timelines are read, so it draws nothing and its timelines hold no keys.
    /// </summary>
    public class Object
    {
        public string mObjectTypeName;
        public PrimitiveGroup mPrimitive;

        public void Load(string dirName, string fileName, string name)
        {
            mObjectTypeName = dirName;
            // The primitive group carries the same type name as the object, and its list is
            // created empty rather than left null.
            mPrimitive = new PrimitiveGroup();
            mPrimitive.mPrimitiveName = name;
            mPrimitive.mObjectTypeName = dirName;
            mPrimitive.mPrimitiveList = new List<Primitives>();
        }

        public TimeLine GetTimeline(string name)
        {
            return new TimeLine();
        }

        public AnimInstance GenerateAnimInstanceList(TimeLine timeline, int instanceIdx)
        {
            AnimInstance anim = new AnimInstance();
            anim.mTimeline = timeline;
            anim.mInstanceIdx = instanceIdx;
            anim.mObjectProgressStateList = new List<AnimProgress>();
            anim.mMainAnimProgress = new AnimProgress();
            // The main progress starts playing the given timeline at time 0.
            anim.mMainAnimProgress.StartPlay(timeline, 0);
            return anim;
        }

        public void UpdateAnimPose(TimeLine timeline, float time, ref AnimInstance anim)
        {
            // Sets an absolute time, so repeating the same call leaves the state as it is.
            anim.mMainAnimProgress.mTime = time;
        }

        public void SimulateAnimInstanceList(TimeLine timeline, float time, ref AnimInstance anim)
        {
            // Adds a time step instead, e.g. 0.5 and then 0.25 from zero gives 0.75.
            anim.mMainAnimProgress.mTime += time;
        }

        public void Draw(Matrix mat, bool b1, bool b2, AnimInstance anim)
        {
        }
    }
}
