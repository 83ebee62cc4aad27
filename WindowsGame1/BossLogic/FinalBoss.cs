/*
 * Runs a final boss fight in which a flat boss face, with one eye and four cannons, is drawn
 * facing the camera and is shot at by one or two players who steer crosshairs. Update advances the
 * cannon timers, player input, projectile travel, hit tests and the eye laser. Draw rebuilds the
 * boss's screen-facing axes and world positions each frame, then renders everything. Update reads
 * positions that Draw writes (cannon mPos, player mWorldSpace and mFirePos, mBossCenter), so
 * targets and hits use the values from the latest Draw. Initialize must run before either call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace WindowsGame1.BossLogic
{
    class FinalBoss
    {
        /// <summary>
        /// Picks which player a cannon shot or the laser aims at.
        /// </summary>
        Random mRand = new Random();

        ArtManager mArtManager;
        MainGame mGame;         

        /// <summary>
        /// Two slots, but only the first mGame.mNumPlayers entries are set up, updated and drawn.
        /// </summary>
        PlayerData[] mPlayer = new PlayerData[2];
        int mCrittersLeft;
       
        Texture2D mBossEye;
        /// <summary>
        /// Offsets in the boss face's 2D space, scaled along mBossH and mBossV from mBossCenter
        /// when drawn.
        /// </summary>
        Vector2 mBossEyePos = new Vector2(0.0f, 0.25f);        
        Texture2D mBossCannon;
        Texture2D mBossMissile;
        /// <summary>
        /// Cannon slots A and C mirror each other across the vertical axis, as do B and D.
        /// </summary>
        Vector2 mBossFireAPos = new Vector2(-0.35f, -0.5f);
        Vector2 mBossFireBPos = new Vector2(-0.75f, -0.15f);
        Vector2 mBossFireCPos = new Vector2(0.35f, -0.5f);
        Vector2 mBossFireDPos = new Vector2(0.75f, -0.15f);
        BossCannonData[] mCannons = new BossCannonData[4];
        List<BossFireData> mBossFireData = new List<BossFireData>();
        /// <summary>
        /// These four are written by Draw each frame: the boss plane centre, the player area
        /// centre, and the horizontal and vertical axes of the face.
        /// </summary>
        Vector3 mBossCenter;
        Vector3 mPlayerAreaCenter;
        Vector3 mBossH;
        Vector3 mBossV;
        /// <summary>
        /// Boss life only drops from hits landed while the laser is on.
        /// </summary>
        int mFinalBossLife = 25;

        public AnimationPlayer mPlayerAnim;

        public void Initialize(ArtManager art, MainGame game)
        {
            mArtManager = art;
            mGame = game;

            mBossEye = game.Content.Load<Texture2D>("Art/textures/FinalBossEye");
            mBossCannon = game.Content.Load<Texture2D>("Art/textures/FinalBossCannon2");
            mBossMissile = game.Content.Load<Texture2D>("Art/textures/BossMissile");

            // The loop below relies on the four slot positions being assigned first; mPos is only
            // filled in later by Draw.
            mCannons[0].m2DPos = mBossFireAPos;
            mCannons[1].m2DPos = mBossFireBPos;
            mCannons[2].m2DPos = mBossFireCPos;
            mCannons[3].m2DPos = mBossFireDPos;
            for (int i = 0; i < mCannons.Length; i++)
            {
                mCannons[i].mLife = 15;
                // Staggers the first shots: cannon 0 fires at 2.0 s, 1 at 2.33, 2 at 2.66, 3 at
                // 2.99, then each fires every 2 s.
                mCannons[i].mFireTimer = i * 0.33f + 2.0f;
                mCannons[i].mBlinkTimer = 0.0f;
            }

            for (int i = 0; i < mGame.mNumPlayers; i++)
            {
                mPlayer[i].mPos = Vector2.Zero;
                mPlayer[i].mBlendPos = Vector2.Zero;
                mPlayer[i].mFireDelay = 0.5f;
                mPlayer[i].mFireData = new List<PlayerFireData>();
                // Difficulty 0 gives 5 lives, 1 gives 4, 2 gives 3.
                mPlayer[i].mLivesLeft = 3 + (2 - mGame.mDifficultyLevel);
            }

            // With two players the crosshair targets start apart, one offset on X and one on Y, so
            // they do not overlap.
            if (game.mNumPlayers == 2)
            {
                mPlayer[0].mBlendPos.X = -0.25f;
                mPlayer[1].mBlendPos.Y = 0.25f;
            }

            mPlayerAnim = mArtManager.SetupAnimation(ArtManager.ModelName.CharacterAnimJump);
            mArtManager.StartAnimation(mPlayerAnim, "Take 001", true);
            // A zero-time update poses the first animation frame before any Draw.
            mArtManager.UpdateAnimation(0.0f, mPlayerAnim);

            // The laser starts switched off, resting at (0, -1), with no sweep in progress.
            mLaserOn = false;
            mLaserSrc = new Vector2(0.0f, -1.0f);
            mLaserDest = mLaserSrc;
            mLaserPos = mLaserSrc;
            mLaserOfs = 0.0f;
            mFinalBossLife = 25;
        }

        Vector2 mLaserSrc;
        Vector2 mLaserDest;
        Vector2 mLaserPos;
        float mLaserOfs = 0.0f;
        bool mLaserOn = false;

        float mFinalBossBlinkTimer;
        int mFinalBossBlink;

        class PlayerFireData
        {
            public Vector3 mFireSrc;
            public Vector3 mFireDest;
            public float mFireOfs;
        }

        class BossFireData
        {
            public Vector3 mFireSrc;
            public Vector3 mFireDest;
            public float mFireOfs;
        }

        struct BossCannonData
        {
            public Vector2 m2DPos;
            public Vector3 mPos;
            public int mLife;
            public float mFireTimer;
            public float mBlinkTimer;
            public int mBlink;
        }

        enum FinalBossState
        {
            StartPlayerShow,
            StartBossShow,
            StartReady,
            Battle,
            BossDying,
        }

        struct PlayerData
        {
            public Vector2 mPos;
            public Vector2 mBlendPos;
            public Vector3 mWorldSpace;
            public Vector3 mFirePos;
            public float mXVel;
            public float mYVel;
            public float mFireDelay;
            public List<PlayerFireData> mFireData;
            public int mLivesLeft;
        }

        public void Update(float time)
        {
            // The player animation runs at half speed.
            mArtManager.UpdateAnimation(time * 0.5f, mPlayerAnim);
            // Each frame mPos moves 10% of the way toward mBlendPos, which smooths stick motion,
            // so the rate depends on the frame rate.
            float blend = 0.1f;

            int cannonLeft = 0;
            for (int i = 0; i < mCannons.Length; i++)
            {
                if (mCannons[i].mLife > 0)
                {
                    mCannons[i].mFireTimer -= time;
                    mCannons[i].mBlinkTimer -= time;
                    // mBlink counts frames. Draw hides a part when (mBlink & 3) >= 2, so while the
                    // blink timer is positive the part flashes two frames on and two off.
                    mCannons[i].mBlink++;
                    if (mCannons[i].mFireTimer < 0.0f)
                    {
                        // Adding 2.0 rather than resetting keeps each cannon on its 2 s cadence
                        // even when a frame overshoots.
                        mCannons[i].mFireTimer += 2.0f;

                        BossFireData data = new BossFireData();
                        data.mFireSrc = mCannons[i].mPos;
                        // Next(200) % mNumPlayers yields 0 or 1 with two players and only 0 with
                        // one.
                        data.mFireDest = mPlayer[mRand.Next(200) % mGame.mNumPlayers].mWorldSpace;
                        data.mFireOfs = 0.0f;
                        mBossFireData.Add(data);
                    }
                    // Counts cannons with life left; dead cannons neither fire nor count.
                    cannonLeft++;
                }
            }

            mFinalBossBlinkTimer -= time;
            mFinalBossBlink++;

            // The laser switches on once two or fewer cannons remain. Nothing in Update switches
            // it off again; only Initialize resets it.
            if (cannonLeft <= 2)
            {
                mLaserOn = true;
            }
        
           
            for (int i = 0; i < mGame.mNumPlayers; i++)
            {
                Input.InputData input = Input.GetInput(i);
                
                Vector2 stickL = input.mLStick;
                // The stick moves the target point. It is clamped to the unit circle after mPos
                // has blended toward it, so mPos trails inside the circle.
                mPlayer[i].mBlendPos += stickL * time;
                mPlayer[i].mPos = mPlayer[i].mPos * (1.0f - blend) + mPlayer[i].mBlendPos * blend;
                if (mPlayer[i].mBlendPos.LengthSquared() > 1.0f)
                {
                    mPlayer[i].mBlendPos.Normalize();
                }

                mPlayer[i].mFireDelay -= time;
                // Fires when the right trigger is past halfway and the cooldown has expired; shots
                // are then at least 0.33 s apart.
                if (input.mRTButton > 0.5f && mPlayer[i].mFireDelay < 0.0f)
                {
                    PlayerFireData data = new PlayerFireData();
                    // A shot flies from the player's world position to their crosshair point on
                    // the boss plane, both taken from the last Draw.
                    data.mFireSrc = mPlayer[i].mWorldSpace;
                    data.mFireDest = mPlayer[i].mFirePos;
                    data.mFireOfs = 0.0f;
                    mPlayer[i].mFireDelay = 0.33f;
                    mPlayer[i].mFireData.Add(data);
                }

                // Removal waits until after the loop because a List cannot change while it is
                // enumerated; only the last shot found finished is removed this frame.
                PlayerFireData delFireData = null;
                foreach (PlayerFireData fire in mPlayer[i].mFireData)
                {
                    // At 0.75 per second a shot arrives after about 1.33 s; hits are tested only
                    // on arrival.
                    fire.mFireOfs += 0.75f * time;
                    if (fire.mFireOfs > 1.0f)
                    {
                        delFireData = fire;

                        // Any cannon within 0.175 of the landing point loses one life and blinks
                        // for 1.5 s.
                        for (int f = 0; f < mCannons.Length; f++)
                        {
                            Vector3 diff = (mCannons[f].mPos - fire.mFireDest);
                            if (diff.Length() < 0.175f)
                            {
                                mCannons[f].mLife--;
                                mCannons[f].mBlinkTimer = 1.5f;
                            }
                        }

                        // A boss hit is measured against the boss centre with a 0.35 radius, and
                        // counts only once the laser is on.
                        Vector3 bossDiff = fire.mFireDest - mBossCenter;
                        if (bossDiff.Length() < 0.35f && mLaserOn)
                        {
                            mFinalBossLife--;
                            mFinalBossBlinkTimer = 1.5f;
                        }
                    }
                }               
                if (delFireData != null)
                {
                    mPlayer[i].mFireData.Remove(delFireData);
                }
            }

            // Boss fire
            // =========
            {
                BossFireData delFireData = null;
                foreach (BossFireData fire in mBossFireData)
                {
                    // Boss shots advance at 0.25 per second and live until offset 1.5 (6 s). Past
                    // 1.0 they carry on beyond the targeted player along the same line.
                    fire.mFireOfs += 0.25f * time;
                    if (fire.mFireOfs > 1.5f)
                    {
                        delFireData = fire;
                    }
                }                
                if (delFireData != null)
                {
                    mBossFireData.Remove(delFireData);
                }
            }

            // Eye
            // ===
            {
                if (mLaserOn && mFinalBossLife > 0)
                {
                    // The laser sweeps from mLaserSrc to mLaserDest along the game's smoothing
                    // curve, and each sweep takes 2 s.
                    float lerp = mGame.GetSmoothTransition(mLaserOfs);
                    mLaserPos = mLaserSrc * (1.0f - lerp) + mLaserDest * lerp;
                    mLaserOfs += time * 0.5f;
                    if (mLaserOfs >= 1.0f)
                    {
                        mLaserSrc = mLaserDest;

                        // The new target is dest + 2·(0.5·p − dest) = p − dest, rescaled to length
                        // 0.6. Example: dest (0,-1) and player at (0,0) give (0,1), which becomes
                        // (0,0.6).
                        int targ = mRand.Next(200) % mGame.mNumPlayers;
                        Vector2 randPos = mPlayer[targ].mPos * 0.5f - mLaserDest;                        
                        mLaserDest += randPos * 2.0f;
                        mLaserDest.Normalize();
                        mLaserDest *= 0.6f;
                        mLaserOfs = 0.0f;
                    }                    
                }
            }
        }

        public int GetBossState()
        {
            // Returns 2 once the boss life is used up, and 0 otherwise.
            if (mFinalBossLife <= 0) return 2;

            return 0;
        }

        /// <summary>
        /// Draws a HUD quad centred at (x, y) with half-widths xs and ys.
        /// </summary>
        public void DrawHUDTexture(Texture2D text, float x, float y, float xs, float ys)
        {
            mGame.mRender.DrawTexture(mGame.mLifeTexture, x - xs, y - ys, x + xs, y + ys, 0.0f, 1.0f);
        }

        public void DrawHUD()
        {
            // Life icons are spaced 1 unit apart along the top, starting at x = -9; the second row
            // mirrors them from x = 9.
            for (int i = 0; i < mPlayer[0].mLivesLeft; i++)
            {
                DrawHUDTexture(mGame.mLifeTexture, -9.0f + i * 1.0f, 7.0f, 0.5f, 0.35f);
            }

            if (mGame.mNumPlayers == 2)
            {
                for (int i = 0; i < mPlayer[0].mLivesLeft; i++)
                {
                    DrawHUDTexture(mGame.mLifeTexture, 9.0f - i * 1.0f, 7.0f, 0.5f, 0.35f);
                }                
            }
        }

        /// <summary>
        /// Places a quad on the boss plane at the offset (xofs, yofs) along the face axes,
        /// extending ±xs and ±ys.
        /// </summary>
        public void DrawBossFeature(Texture2D text, float xs, float ys, float xofs, float yofs)
        {
            Vector3 pos = mBossCenter + xofs * mBossH + yofs * mBossV;

            mGame.mRender.DrawTexture(text,
                pos - mBossH * xs - mBossV * ys,
                pos + -mBossH * xs + mBossV * ys,
                pos + mBossH * xs - mBossV * ys,
                pos + mBossH * xs + mBossV * ys,
                0xffffffff);
        }

        /// <summary>
        /// dist interpolates from the boss plane (0) to the player area (1), which lets the laser
        /// particles travel out toward the players.
        /// </summary>
        public void DrawParticleTexture(Texture2D text, float xs, float ys, float xofs, float yofs, float dist, uint color)
        {
            Vector3 pos = mBossCenter * (1.0f - dist) + mPlayerAreaCenter * dist + xofs * mBossH + yofs * mBossV;

            mGame.mRender.DrawTexture(text,
                pos - mBossH * xs - mBossV * ys,
                pos + -mBossH * xs + mBossV * ys,
                pos + mBossH * xs - mBossV * ys,
                pos + mBossH * xs + mBossV * ys,
                color);
        }

        public void Draw(Vector3 camPos,
            Vector3 camTarget,
            Vector3 up)
        {
            // The camera position is used as the direction from the origin to the camera; h is
            // perpendicular to it and to up, giving the face's horizontal axis.
            Vector3 toPlayer = camPos;
            toPlayer.Normalize();
            Vector3 h = Vector3.Cross(toPlayer, up);
            // The boss plane sits 90% of the way to the camera target, and the player area 70% of
            // the way toward the camera.
            mBossCenter = camPos * 0.1f + camTarget * 0.9f;
            mPlayerAreaCenter = camPos * 0.7f + camTarget * 0.3f;
            mBossH = h;
            mBossV = up;

            // While the blink timer runs, the eye is skipped on alternate pairs of frames.
            if (mFinalBossBlinkTimer <= 0.0f || (mFinalBossBlink & 3) < 2)            
            {
                if (mFinalBossLife > 0)
                {
                    DrawBossFeature(mBossEye, 0.25f, 0.25f, mBossEyePos.X, mBossEyePos.Y);
                }
            }            

            for (int i = 0; i < mCannons.Length; i++)
            {
                if (mCannons[i].mBlinkTimer <= 0.0f || (mCannons[i].mBlink & 3) < 2)
                {
                    if (mCannons[i].mLife > 0)
                    {
                        DrawBossFeature(mBossCannon, 0.2f, 0.2f, mCannons[i].m2DPos.X, mCannons[i].m2DPos.Y);
                    }
                }
                // Cannon world positions are refreshed whether or not the cannon was drawn this
                // frame, so firing and hit tests stay current.
                mCannons[i].mPos = mBossCenter + h * mCannons[i].m2DPos.X + up * mCannons[i].m2DPos.Y;                
            }

            // Players spread over half their stick range in their own area, while their aim point
            // spreads 0.7 on the boss plane, matching the crosshair offset.
            float bossDrawScale = 0.5f;
            float playerDrawScale = 0.7f;

            // boss fire
            foreach (BossFireData data in mBossFireData)
            {
                Vector3 pos = data.mFireSrc * (1.0f - data.mFireOfs) + data.mFireDest * data.mFireOfs;
                // The model faces the camera, then is scaled and moved to the shot's interpolated
                // position.
                Matrix m = Matrix.CreateWorld(Vector3.Zero, toPlayer, up) * Matrix.CreateScale(0.03f) * Matrix.CreateTranslation(pos);
                mArtManager.SetWorld(m);
                mArtManager.DrawPieceObject(ArtManager.ModelName.Boulder1,
                    Vector3.Zero, 0.0f, false, -1, false, 0.0f, false, false);
            }


            // players            
            for (int i = 0; i < mGame.mNumPlayers; i++)
            {
                // X is negated along h here and in the crosshair below, so the player and the
                // crosshair move to the same side.
                Vector3 playerWorldSpace = mPlayerAreaCenter - h * mPlayer[i].mPos.X * bossDrawScale + up * mPlayer[i].mPos.Y * bossDrawScale;
                Vector3 playerFireEndSpace = mBossCenter - h * mPlayer[i].mPos.X * playerDrawScale + up * mPlayer[i].mPos.Y * playerDrawScale;
                mPlayer[i].mWorldSpace = playerWorldSpace;
                mPlayer[i].mFirePos = playerFireEndSpace;

                DrawBossFeature(mGame.mCrossHair, 0.1f, 0.1f, -mPlayer[i].mPos.X * playerDrawScale, mPlayer[i].mPos.Y * playerDrawScale);

                Matrix m;
                m = Matrix.CreateWorld(Vector3.Zero, toPlayer, up) * Matrix.CreateScale(0.06f) * Matrix.CreateTranslation(playerWorldSpace);    
                mArtManager.SetWorld(m);
                // Player 0 uses the jumping model; other players use the red model with the same
                // animation.
                if (i == 0)
                {
                    mArtManager.DrawPieceObject(ArtManager.ModelName.CharacterAnimJump,
                        Vector3.Zero, 0.0f, false, -1, false, 0.0f, false, false, mPlayerAnim);
                }
                else
                {
                    mArtManager.DrawPieceObject(ArtManager.ModelName.CharacterRed,
                        Vector3.Zero, 0.0f, false, -1, false, 0.0f, false, false, mPlayerAnim);
                }

                foreach (PlayerFireData data in mPlayer[i].mFireData)
                {
                    Vector3 pos = data.mFireSrc * (1.0f - data.mFireOfs) + data.mFireDest * data.mFireOfs;
                    m = Matrix.CreateWorld(Vector3.Zero, toPlayer, up) * Matrix.CreateScale(0.02f) * Matrix.CreateTranslation(pos);
                    mArtManager.SetWorld(m);
                    mArtManager.DrawPieceObject(ArtManager.ModelName.CritterAnimModelA,
                        Vector3.Zero, 0.0f, false, -1, false, 0.0f, false, false, mGame.mCritterAnimA);
                }
            }

            // laser
            if (mLaserOn && mFinalBossLife > 0)
            {
                Vector2 pos = mLaserPos;
                Vector2 ep = mBossEyePos;
                // The beam is 100 particle pairs from the eye to mLaserPos, each a 0.025 tinted
                // glow with a 0.015 white core, sliding from the boss plane toward the player area
                // as lerp grows.
                for (int i = 0; i < 100; i++)
                {
                    float lerp = i / 100.0f;
                    Vector2 lp = ep * (1.0f - lerp) + pos * lerp;
                    DrawParticleTexture(mGame.mParticleManager.mTextures[2], 0.025f, 0.025f, -lp.X, lp.Y, lerp, 0xff2020c0);
                    DrawParticleTexture(mGame.mParticleManager.mTextures[2], 0.015f, 0.015f, -lp.X, lp.Y, lerp, 0xffffffff);
                }    

                Vector2 lensPos = pos;
                // A larger flare marks the beam tip in the player area.
                DrawParticleTexture(mGame.mParticleManager.mTextures[23], 0.1f, 0.1f, -lensPos.X, lensPos.Y, 1.0f, 0xff2020c0);
            }

        }
        
    }
}
