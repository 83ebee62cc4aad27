using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace SceneEditor.Elements
{
    /// <summary>
    /// Pairs an object type with its directory name.
    /// </summary>
    public class ObjectTypeValues
    {
        public ObjectType mObjectType;
        public string mDirectoryName;

        public ObjectTypeValues(ObjectType objType, string dirName)
        {
            mObjectType = objType;
            mDirectoryName = dirName;
        }
    }

    /// <summary>
    /// Primitives grouped under a name and an object type name.
    /// </summary>
    public class PrimitiveGroup
    {
        public List<Primitives> mPrimitiveList;
        public string mPrimitiveName;
        public string mObjectTypeName;
    }

    /// <summary>
    /// A placed copy of an entity. mInstanceMatrix holds its transform and mZPosition a separate
    /// depth value.
    /// </summary>
    public class Instance
    {
        public string mObjectTypeName;
        public string mEntityName;
        public string mInstanceName;

        public Matrix mInstanceMatrix;
        public Object mInstance;

        public float mZPosition;
    }

    public class AnimProgress
    {
        /// <summary>
        /// When mPendingTimeline is set, it replaces mTimeline once the end of the current timeline
        /// is signalled.
        /// </summary>
        public TimeLine mTimeline; //The currently playing timeline, or null if not playing
        public TimeLine mPendingTimeline; //A pending timeline to be changed to once we are alerted to end of this current timeline
        public bool mPlaying; //Currently playing
        public bool mEnded; //Indicates animation ended
        public bool mLooped; //Indicates timeline looped
        public bool mPaused; //Indicates playback has been paused
        public bool mBreakLoop; //Indicates loop is disabled at end of playback
        public float mTime; //Current playback time

        /** Starts playing animation. */
        public void StartPlay(TimeLine timeLine, float time) {
            this.mTimeline = timeLine;
            this.mPendingTimeline = null;
            this.mPlaying = true;
            this.mEnded = false;
            this.mLooped = false;
            this.mPaused = false;
            this.mBreakLoop = false;
            this.mTime = time;
        }
    }

    public class AnimInstance
    {
        public TimeLine mTimeline; //The timeline
        public int mInstanceIdx; //The animation instance
        /// <summary>
        /// Holds one progress entry per object, alongside mMainAnimProgress for the instance as a
        /// whole.
        /// </summary>
        public List<AnimProgress> mObjectProgressStateList; //Animation frame state per object
        public AnimProgress mMainAnimProgress;
    }

    public class Primitives
    {
    }
}
