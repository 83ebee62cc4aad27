/*
 * Update runs three passes in order. Clip keyframes set each bone's local transform, parent chains
 * turn those into world transforms, and the inverse bind pose turns those into the skin transforms
 * that GetSkinTransforms returns. Keys are applied forward from mCurrentKeyframe, so moving ahead
 * reads only the new keys, while moving back replays from the bind pose. StartClip has to run
 * before any Update, because Update reads mCurrentClip.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Plays one AnimationClip of a SkinningData and works out the bone matrices a skinned effect
    /// needs. A looping clip wraps around; any other clip holds its last pose once it reaches its
    /// Duration. A stopped player keeps its pose through later updates.
    /// </summary>
    public class AnimationPlayer
    {
        AnimationClip mCurrentClip;
        TimeSpan mCurrentTime;
        /// <summary>
        /// Index of the next key not yet applied; every key before it is already in
        /// mBoneTransforms.
        /// </summary>
        int mCurrentKeyframe;
        bool mLoop;
        bool mStopped;

        Matrix[] mBoneTransforms;
        Matrix[] mWorldTransforms;
        Matrix[] mSkinTransforms;

        SkinningData mSkinningData;

        public AnimationPlayer(SkinningData skinningData)
        {
            mSkinningData = skinningData;

            // The three arrays hold one entry per bind-pose bone.
            mBoneTransforms = new Matrix[skinningData.BindPose.Count];
            mWorldTransforms = new Matrix[skinningData.BindPose.Count];
            mSkinTransforms = new Matrix[skinningData.BindPose.Count];
        }

        public SkinningData SkinningData
        {
            get { return mSkinningData; }
        }

        /// <summary>
        /// Starts the clip from its beginning and poses the bones for time zero straight away.
        /// </summary>
        public void StartClip(AnimationClip clip, bool loop)
        {
            mCurrentClip = clip;
            mLoop = loop;
            mStopped = false;
            mCurrentTime = TimeSpan.Zero;
            mCurrentKeyframe = 0;

            // Bones with no key at time zero keep their bind pose.
            mSkinningData.BindPose.CopyTo(mBoneTransforms, 0);

            // Applies every key at time zero with an identity root; the next Update supplies the
            // real root.
            Update(TimeSpan.Zero, false, Matrix.Identity);
        }

        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            UpdateBoneTransforms(time, relativeToCurrentTime);
            UpdateWorldTransforms(rootTransform);
            UpdateSkinTransforms();
        }

        void UpdateBoneTransforms(TimeSpan time, bool relativeToCurrentTime)
        {
            // A stopped player re-evaluates at its held time, so no further keys are applied and
            // the pose stays.
            if (mStopped)
            {
                time = mCurrentTime;
                relativeToCurrentTime = false;
            }

            // Absolute times, passed with relativeToCurrentTime false, are used as given, with no
            // wrap or clamp.
            if (relativeToCurrentTime)
            {
                time += mCurrentTime;

                if (mLoop)
                {
                    // Looping wraps by ticks, e.g. 2.5 s into a 2 s clip gives 0.5 s, which is
                    // below mCurrentTime, so the reset below replays from the start. A zero
                    // Duration skips the wrap, which would otherwise divide by zero.
                    if (mCurrentClip.Duration > TimeSpan.Zero)
                        time = TimeSpan.FromTicks(time.Ticks % mCurrentClip.Duration.Ticks);
                }
                else if (time > mCurrentClip.Duration)
                {
                    // A one-shot clip stops at its end, which lets IsAnimFinished become true.
                    time = mCurrentClip.Duration;
                }
            }

            // Going back in time restarts from the bind pose and the first keyframe.
            if (time < mCurrentTime)
            {
                mCurrentKeyframe = 0;
                mSkinningData.BindPose.CopyTo(mBoneTransforms, 0);
            }

            mCurrentTime = time;

            List<Keyframe> keyframes = mCurrentClip.Keyframes;

            while (mCurrentKeyframe < keyframes.Count)
            {
                Keyframe keyframe = keyframes[mCurrentKeyframe];

                // Keys are sorted by time, so the first later key ends the pass; a key exactly at
                // the current time is applied.
                if (keyframe.Time > mCurrentTime)
                    break;

                // A later key for the same bone overwrites an earlier one, leaving the last key at
                // or before the current time.
                mBoneTransforms[keyframe.Bone] = keyframe.Transform;

                mCurrentKeyframe++;
            }
        }

        void UpdateWorldTransforms(Matrix rootTransform)
        {
            // Bone 0 is the root and takes rootTransform; XNA's row-vector order puts the local
            // matrix before the parent's.
            mWorldTransforms[0] = mBoneTransforms[0] * rootTransform;

            for (int bone = 1; bone < mWorldTransforms.Length; bone++)
            {
                // Parents come before their children, so the parent's world matrix has already
                // been set in this pass.
                int parentBone = mSkinningData.SkeletonHierarchy[bone];

                mWorldTransforms[bone] = mBoneTransforms[bone] * mWorldTransforms[parentBone];
            }
        }

        void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < mSkinTransforms.Length; bone++)
            {
                // Takes each vertex from bind-pose space back to the bone, then out to its
                // animated world pose.
                mSkinTransforms[bone] = mSkinningData.InverseBindPose[bone] * mWorldTransforms[bone];
            }
        }

        public Matrix[] GetSkinTransforms()
        {
            // Returns the internal array, which each Update refills in place.
            return mSkinTransforms;
        }

        public bool IsAnimFinished()
        {
            // A looping clip is never finished; a one-shot clip is finished once its time reaches
            // Duration.
            return !mLoop && mCurrentTime >= mCurrentClip.Duration;
        }

        public void StopAnimation()
        {
            // Only sets the flag; the next Update holds the current time.
            mStopped = true;
        }
    }
}
