/*
 * Checks ArtManager on hand-built data: clip timing through StartAnimation and UpdateAnimation on
 * a one-bone player, ray casts with no terrain, and the edge lines built beside a curve.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinnedModel;
using Xunit;

namespace WindowsGame1.Tests
{
    public class ArtTests
    {
        readonly ArtManager mArt = new ArtManager(null, null);

        // One bone that steps from x = 0 to x = 1 halfway through a one-second clip.
        static AnimationPlayer CreatePlayer()
        {
            List<Keyframe> keyframes = new List<Keyframe>
            {
                new Keyframe(0, TimeSpan.Zero, Matrix.Identity),
                new Keyframe(0, TimeSpan.FromSeconds(0.5), Matrix.CreateTranslation(1, 0, 0)),
            };
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>
            {
                { "Take 001", new AnimationClip(TimeSpan.FromSeconds(1), keyframes) },
            };
            // One root bone (parent -1) with identity bind and inverse-bind matrices makes the
            // skin transform equal the current keyframe, so Translation.X shows which key is
            // active.
            return new AnimationPlayer(new SkinningData(clips, new List<Matrix> { Matrix.Identity },
                new List<Matrix> { Matrix.Identity }, new List<int> { -1 }));
        }

        [Fact]
        public void AOneShotAnimationFinishesAfterItsClipAndNotBefore()
        {
            AnimationPlayer anim = CreatePlayer();
            mArt.StartAnimation(anim, "Take 001", false);
            Assert.Equal(Matrix.Identity, anim.GetSkinTransforms()[0]);

            // 0.75 s is past the 0.5 s key but inside the 1 s clip, so X is 1 and the clip is not
            // finished.
            mArt.UpdateAnimation(0.75f, anim);
            Assert.False(anim.IsAnimFinished());
            Assert.Equal(1.0f, anim.GetSkinTransforms()[0].Translation.X);

            // 0.75 + 0.5 = 1.25 s runs past the end, so the clip finishes and holds its last key.
            mArt.UpdateAnimation(0.5f, anim);
            Assert.True(anim.IsAnimFinished());
            Assert.Equal(1.0f, anim.GetSkinTransforms()[0].Translation.X);
        }

        [Fact]
        public void ALoopingAnimationWrapsAndAStoppedOneKeepsItsPose()
        {
            AnimationPlayer anim = CreatePlayer();
            mArt.StartAnimation(anim, "Take 001", true);
            // Looping, 1.25 s wraps to 0.25 s, which is before the 0.5 s key, so X is back to 0.
            mArt.UpdateAnimation(1.25f, anim);
            Assert.False(anim.IsAnimFinished());
            Assert.Equal(0.0f, anim.GetSkinTransforms()[0].Translation.X);

            // 0.25 + 0.5 = 0.75 s reaches the second key. After StopAnimation, a further 0.5 s
            // leaves X at 1, and a stopped clip does not count as finished.
            mArt.UpdateAnimation(0.5f, anim);
            anim.StopAnimation();
            mArt.UpdateAnimation(0.5f, anim);
            Assert.Equal(1.0f, anim.GetSkinTransforms()[0].Translation.X);
            Assert.False(anim.IsAnimFinished());
        }

        [Fact]
        public void WithoutTerrainTheRayCastsFindTheGroundAtHeightZero()
        {
            Vector3 pos = new Vector3(0, 3, 4);
            // (0, 3, 4) has length 5, so the ground point at radius 1 is (0, 0.6, 0.8).
            Assert.Equal(new Vector3(0, 0.6f, 0.8f), mArt.RayCastModel(pos));
            Assert.Equal(new Vector3(0, 0.6f, 0.8f), mArt.RayCastModelHighest(pos));
            Assert.Equal(Vector2.Zero, mArt.RayCastModelUV(pos));
        }

        [Fact]
        public void BorderingSplineEdgesRunBesideTheCurveAtTheGivenWidth()
        {
            // A quarter arc of the unit circle in the XY plane. Each edge point lies 0.005 off the
            // plane along Z, and each top and bottom pair is centred on its curve point.
            List<Vector3> points = new List<Vector3> { Vector3.UnitY, Vector3.Normalize(new Vector3(1, 1, 0)), Vector3.UnitX };
            List<Vector3> top, bottom;
            mArt.GetBorderingSplineInfo(points, out top, out bottom, 0.005f, false, false);

            Assert.Equal(3, top.Count);
            Assert.Equal(3, bottom.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(0.005f, Math.Abs(top[i].Z), 5);
                Assert.Equal(points[i], (top[i] + bottom[i]) / 2);
            }
        }
    }
}
