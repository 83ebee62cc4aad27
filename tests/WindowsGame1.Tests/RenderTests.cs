/*
 * Checks DeferredRender's frame handoff, its vertex lights and its visibility filters, and how
 * ParticleSystem emitters and particles age. DeferredRender keeps its state in statics shared by
 * every test in the "Game" collection. Tests that change levels, lights or motion blur therefore
 * set them back at the end. Particle tests build their own ParticleSystem, so they share nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace WindowsGame1.Tests
{
    [Collection("Game")]
    public class RenderTests
    {
        readonly MainGame mGame;

        public RenderTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
            // xUnit builds a new instance for each test, so the renderer is set up again before
            // every test.
            DeferredRender.Initialize(null, null, mGame);
        }

        void Transfer(float time)
        {
            // One player, no flags and zeroed per-player arrays; only the frame time differs
            // between calls.
            DeferredRender.TransferToDeferredRenderer(time, 1, false, false, new float[MainGame.kMaxPlayers], 0.0f, new Vector3[MainGame.kMaxPlayers]);
        }

        [Fact]
        public void TransferHandsTheQueuedFrameToRenderAndStartsAnEmptyOne()
        {
            // With the camera view on, the object queued next goes to the scene list; with it off,
            // to the HUD list.
            mGame.mRender.mCameraView = true;
            Render.DeferredRenderInfo scene = DeferredRender.GetRenderObject();
            DeferredRender.SetRenderObject(scene);
            // This draw state is carried by the HUD object queued next, while the scene object
            // keeps the state it was queued under, which must be Both.
            DeferredRender.mDrawState = DeferredRender.DrawState.ParallelWorldOnly;
            mGame.mRender.mCameraView = false;
            Render.DeferredRenderInfo hud = DeferredRender.GetRenderObject();
            DeferredRender.SetRenderObject(hud);
            DeferredRender.mDrawState = DeferredRender.DrawState.Normal;
            DeferredRender.AddModelObject(new ArtManager.ModelRenderInfo());
            DeferredRender.AddProceduralObject(null, 1.0f, true, false, 0, false, 0);

            Transfer(0.016f);

            // After the transfer sRender holds exactly what was queued, and sFill starts the next
            // frame empty.
            Assert.Equal(new[] { scene }, DeferredRender.sRender.mScene);
            Assert.Equal(new[] { hud }, DeferredRender.sRender.mHUD);
            Assert.Single(DeferredRender.sRender.mModels);
            Assert.Equal(0, DeferredRender.sRender.mNumProcedural);
            Assert.Empty(DeferredRender.sFill.mScene);
            Assert.Empty(DeferredRender.sFill.mModels);
            Assert.Equal(DeferredRender.DrawState.Both, scene.mDrawState);
            Assert.Equal(DeferredRender.DrawState.ParallelWorldOnly, hud.mDrawState);
            // The scene object must carry an alpha fade of 1.0 after the transfer.
            Assert.Equal(1.0f, scene.mAlphaFade);
        }

        [Fact]
        public void TransferEasesMotionBlurAndCopiesShakeAndGlows()
        {
            mGame.mRender.mMotionBlur[0] = 0.0f;
            mGame.mMotionBlurTarget[0] = 0.8f;
            mGame.mShakeValues[2] = 0.3f;
            LightManager.mBombPlayerLight[0] = 0.5f;
            LightManager.mBombPlayerPos[0] = new Vector3(1, 2, 3);
            LightManager.mGemTimer[1, 2] = 1.5f;

            Transfer(0.1f);
            // Motion blur eases toward its target: from 0 with target 0.8, one 0.1 s transfer
            // gives 0.4 and the next gives 0.8.
            Assert.Equal(0.4f, mGame.mRender.mMotionBlur[0], 4);
            Assert.Equal(0.3f, mGame.mArtManager.mShakeValues[2]);
            // One light from the bomb glow and one from gem timer [1,2].
            Assert.Equal(2, DeferredRender.mNumVertexLights);
            Assert.Equal(new Vector3(1, 2, 3), DeferredRender.mVertexLightPosition[0]);

            // The bomb glow has run out after its half second, the gem glow has not.
            LightManager.Update(1.0f);
            Transfer(0.1f);
            Assert.Equal(0.8f, mGame.mRender.mMotionBlur[0], 4);
            Assert.Equal(1, DeferredRender.mNumVertexLights);
            // Gem timer: 1.5 − 1.0 = 0.5 left, so its glow still counts.
            Assert.Equal(0.5f, LightManager.mGemTimer[1, 2], 4);

            // Cleanup for the shared statics: another second runs out the gem timer, and blur and
            // its target go back to 0.
            LightManager.Update(1.0f);
            mGame.mMotionBlurTarget[0] = 0.0f;
            mGame.mRender.mMotionBlur[0] = 0.0f;
        }

        [Fact]
        public void ViewsDrawTheirOwnBoardTheTeleportTargetAndEverythingWithoutABoard()
        {
            // A level number of −1 for view 0 lets that view show every level.
            DeferredRender.mLevelNo[0] = -1;
            Assert.True(DeferredRender.IsLevelVisible(7, 0));

            DeferredRender.mLevelNo[0] = 5;
            // A view shows its own level, its second level (105 here) and level −1 items, but no
            // other level such as 205.
            DeferredRender.mLevelNo2[0] = 105;
            Assert.True(DeferredRender.IsLevelVisible(5, 0));
            Assert.True(DeferredRender.IsLevelVisible(105, 0));
            Assert.True(DeferredRender.IsLevelVisible(-1, 0));
            Assert.False(DeferredRender.IsLevelVisible(205, 0));

            // Both passes any filter, and of the two single states only the one matching
            // mDrawStateRender is shown.
            DeferredRender.mDrawStateRender = DeferredRender.DrawState.NonParallelWorldOnly;
            Assert.True(DeferredRender.IsDrawStateVisible(DeferredRender.DrawState.Both));
            Assert.True(DeferredRender.IsDrawStateVisible(DeferredRender.DrawState.NonParallelWorldOnly));
            Assert.False(DeferredRender.IsDrawStateVisible(DeferredRender.DrawState.ParallelWorldOnly));

            // Reset so later tests see every level.
            DeferredRender.mLevelNo[0] = -1;
            DeferredRender.mLevelNo2[0] = -1;
        }

        [Fact]
        public void AnExplosionMovesFadesAndIsGoneAfterItsLife()
        {
            ParticleSystem particles = new ParticleSystem(null);
            particles.Init(mGame, null);
            particles.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion, new Vector3(0, 1.02f, 0), Vector3.UnitX,
                0.02f, Vector3.Zero, 1.0f, 0, null, -1);

            // An explosion makes its particles at once and leaves no emitter after the first
            // update.
            Assert.NotEmpty(particles.mParticles);
            Vector3 start = particles.mParticles[0].mPos;

            particles.Update(0.1f);
            Assert.NotEmpty(particles.mParticles);
            Assert.NotEqual(start, particles.mParticles[0].mPos);
            Assert.Empty(particles.mEmitters);

            particles.Update(2.0f);
            // Two more seconds exceed every particle's life, so the list empties.
            Assert.Empty(particles.mParticles);
        }

        [Fact]
        public void ARocketExhaustEmitsWhileThePlayerBoostsAndStopsAfterwards()
        {
            ParticleSystem particles = new ParticleSystem(null);
            particles.Init(mGame, null);
            mGame.mBoostParticles[0] = true;
            mGame.mBoostPlayerPosition[0] = new Vector3(0, 1.1f, 0);
            // The rocket gets the game so its emitter can read mBoostParticles and
            // mBoostPlayerPosition for player 0; nothing is spawned until the first Update.
            particles.CreateParticleSystem(ParticleSystem.ParticleTypes.PlayerRocket, Vector3.Zero, Vector3.UnitX,
                0.02f, Vector3.Zero, 1.0f, 0, mGame, -1);
            Assert.Empty(particles.mParticles);

            particles.Update(0.1f);
            Assert.Single(particles.mEmitters);
            Assert.NotEmpty(particles.mParticles);

            mGame.mBoostParticles[0] = false;
            particles.Update(0.1f);
            // Once the boost flag is cleared, the emitter is gone after the next update, while its
            // particles live on until ResetParticles clears them.
            Assert.Empty(particles.mEmitters);

            particles.ResetParticles();
            Assert.Empty(particles.mParticles);
        }
    }
}
