/*
 * Handles the gameplay behaviour of board pieces. It covers crystal pickup, setup of each piece
 * type as a level starts, searches over the board's shared piece list, and geometry helpers that
 * treat mPos as a direction on the board sphere. CollectCrystal feeds gem counts into a player's
 * Ball, writes a glow into the static LightManager slot arrays, and drives the audio manager's
 * arpeggio counters. InitCustomPiece fills mCustomPieces, an untyped list whose slot order per
 * piece type other code reads back. It also adds particles, spawned bombs or enemy balls to the
 * board. The board's mArbitraryObjects list is the common state that most lookups and spawners
 * read or append to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

namespace WindowsGame1
{
    public partial class Pieces
    {
        /// <summary>
        /// Credits the ball once per gem, lights a glow at this piece, and plays a gem sound. A
        /// count of 0 credits nothing but still lights the glow and plays a sound.
        /// </summary>
        public void CollectCrystal(Ball ballSystem, int numGems, GameBoard.CrystalTypes crystalType)
        {
            // More than one gem goes through the large-gem path. A single gem takes the else
            // branch and calls FoodCollection once.
            if (numGems > 1)
            {
                //check if unlocked orb
                if (numGems > 5 && mGameBoard.mNumPlayers == 1)
                {
                    // The level number is reduced modulo 100 to index the profile's per-level
                    // data, so level 112 writes entry 12. The unlock is recorded only in
                    // single-player and only for more than five gems in one pickup.
                    mGame.mProfile.GetData().mLevelInfo[mGameBoard.mLevelNo % 100].mLargeOrb = 1;
                }

                //big gem
                for (int x = 0; x < numGems; x++)
                    ballSystem.FoodCollectionLargeGem();
            }
            else
            {
                for (int x = 0; x < numGems; x++)
                    ballSystem.FoodCollection();
            }

            // Ends false when at least one player exists and the game's combo value is 5 or more.
            // With zero players the loop never runs and the flag stays true.
            bool sComboAudio = true;
            for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
            {
                if (mGameBoard.mGame.mComboValue >= 5)
                    sComboAudio = false;
            }

            int playerNo = ballSystem.mPlayerNo;
            // The gem lights form a per-player ring. mGemIdx holds the slot to write, and the wrap
            // below sends the last slot back to 0, overwriting the oldest glow.
            int target = LightManager.mGemIdx[playerNo];
            LightManager.mGemTimer[playerNo, target] = 1.5f;
            float scale = mGameBoard.mLevelInfo.mGemGlowScale;
            LightManager.mGemColor[playerNo, target] = new Vector3(0.75f, 0.75f, 0.5f) * scale;
            // The tiers overwrite each other in order. For example, 7 gems leave a 2.0 timer with
            // the green-tinted colour, and 12 gems pass both checks and end at 3.0 with the red
            // tint. Every colour is scaled by the level's mGemGlowScale.
            if (numGems >= 5)
            {
                LightManager.mGemTimer[playerNo, target] = 2.0f;
                LightManager.mGemColor[playerNo, target] = new Vector3(0.5f, 0.75f, 0.5f) * scale;
            }
            if (numGems >= 10)
            {
                LightManager.mGemTimer[playerNo, target] = 3.0f;
                LightManager.mGemColor[playerNo, target] = new Vector3(0.75f, 0.5f, 0.5f) * scale;
            }

            // The glow sits at the piece's world position, pushed along mPos by 1.5 ball radii.
            // This offset is not multiplied by mScale.
            LightManager.mGemPos[playerNo, target] = GetAbsolutePosition() + mPos * mGameBoard.mBallRadius * 1.5f;
            LightManager.mGemIdx[playerNo] = (target + 1) % LightManager.kNumGemLights;

            // Five or more gems use the big-gem sound and leave the arpeggio counters untouched.
            if (numGems >= 5)
            {
                mGame.mAudioManager.PlayBigGem(-1, this);
            }
            else
            {
                // NUM_SOUNDS serves as the no-sound answer. Returning here skips playback, but the
                // light set above stays active.
                AudioManager.SoundName snd;
                mGame.mAudioManager.GetGemSounds(out snd);

                if(snd == AudioManager.SoundName.NUM_SOUNDS)
                    return;

                // Below a combo of 5, the sound plays with arpeggio parameter 1. The counter and
                // crystal type are then reset, so the next combo starts from the first note.
                if (sComboAudio)
                {
                    var sndinst = mGameBoard.mGame.mAudioManager.SetupSound(snd, mPos, mRot, mHeight, mRayCastHeight, mGameBoard);
                    mGameBoard.mGame.mAudioManager.SetLocal(sndinst, "Gem_Arpeggio", 1);
                    mGameBoard.mGame.mAudioManager.Play(sndinst);

                    mGameBoard.mGame.mAudioManager.mArpeggioValue = 0;
                    mGameBoard.mGame.mAudioManager.mArpeggioCrystalValue = GameBoard.CrystalTypes.None;
                }
                else
                {
                    // During a combo, the note comes from the running counter and the crystal
                    // type, and the counter then increments. Each successive gem therefore
                    // requests the next arpeggio number.
                    mGameBoard.mGame.mAudioManager.mArpeggioCrystalValue = crystalType;

                    if (mGameBoard.mGame.mComboValue >= 5)
                    {
                        var sndinst = mGameBoard.mGame.mAudioManager.SetupSound(snd, mPos, mRot, mHeight, mRayCastHeight, mGameBoard);
                        var sN = mGameBoard.mGame.mAudioManager.GetArpeggioGemNumber(mGameBoard.mGame.mAudioManager.mArpeggioValue, crystalType);
                        mGameBoard.mGame.mAudioManager.SetLocal(sndinst, "Gem_Arpeggio", sN);
                        mGameBoard.mGame.mAudioManager.Play(sndinst);

                        mGameBoard.mGame.mAudioManager.mArpeggioValue++;
                    }
                    else
                    {
                        var sndinst = mGameBoard.mGame.mAudioManager.SetupSound(snd, mPos, mRot, mHeight, mRayCastHeight, mGameBoard);
                        mGameBoard.mGame.mAudioManager.SetLocal(sndinst, "Gem_Arpeggio", 1);
                        mGameBoard.mGame.mAudioManager.Play(sndinst);
                    }
                }
            }
        }

        /// <summary>
        /// Tests the board's areas in list order and returns the first EnemyRegion that contains
        /// this piece's position and rotation. Returns null when none matches.
        /// </summary>
        protected GameBoard.AreaCollision GetEnemyAreaCollision()
        {
            foreach (var area in mGameBoard.mAreaCollisions)
            {
                if(area.mPieceType == Pieces.PieceType.EnemyRegion && mGameBoard.mCurvedSpheres.IsPointInArea(mPos, mRot, area))
                    return area;
            }

            return null;
        }

        /// <summary>
        /// Builds a new list of every other piece sharing this piece's type, excluding this
        /// instance by reference. The list is empty when the piece is the only one of its type.
        /// </summary>
        protected List<Pieces> GetEnemyTypeList()
        {
            PieceType pType = mPieceType;
            List<Pieces> pList = new List<Pieces>();

            for (int i = 0; i < mGameBoard.mArbitraryObjects.Count; ++i)
            {
                if (mGameBoard.mArbitraryObjects[i] == this)
                    continue;

                if (mGameBoard.mArbitraryObjects[i].mPieceType == pType)
                    pList.Add(mGameBoard.mArbitraryObjects[i]);
            }

            return pList;
        }

        /// <summary>
        /// Finds the nearest piece of the given type by squared board-local distance. It skips this
        /// piece and pieces with no line collisions. The start value 1,000,000 means candidates at
        /// squared distance 1e6 or more are never picked, and ties keep the earlier list entry.
        /// </summary>
        protected Pieces GetClosestObject(PieceType ptype)
        {
            Pieces closestPiece = null;
            float closestDist = 1000000.0f;

            for (int i = 0; i < mGameBoard.mArbitraryObjects.Count; ++i)
            {
                Pieces pObj = mGameBoard.mArbitraryObjects[i];
                float vDist = (pObj.mPos - mPos).LengthSquared();

                if (pObj.mPieceType == ptype 
                    && pObj != this
                    && vDist < closestDist && pObj.mLineCollisions.Count > 0)
                {
                    closestPiece = pObj;
                    closestDist = vDist;
                }
            }

            return closestPiece;
        }

        /// <summary>
        /// Counts only matching pieces other than this one, in list order. For the list [A, this,
        /// B] of the same type, index 0 gives A and index 1 gives B. A negative or too-large index
        /// returns null.
        /// </summary>
        protected Pieces GetObjectAtIndex(PieceType ptype, int index)
        {
            int n = 0;
            for (int i = 0; i < mGameBoard.mArbitraryObjects.Count; ++i)
            {
                Pieces pObj = mGameBoard.mArbitraryObjects[i];

                if (pObj.mPieceType == ptype && pObj != this)
                {
                    if (index == n)
                        return pObj;

                    ++n;
                }
            }

            return null;
        }

        /// <summary>
        /// Launches the given piece from this piece's position along rot, storing 1.5 ball radii in
        /// its mPieceStatus and the value 2 in its first custom slot. The piece must already have
        /// at least one mCustomPieces entry, or the index write throws. Collision setup runs before
        /// the height is added so the lift applies to the freshly built collisions.
        /// </summary>
        protected void SetProjectile(ref Pieces piece, Vector3 rot)
        {
            piece.mPos = this.mPos;
            piece.mRot = rot;
            piece.mPieceStatus = mGameBoard.mBallRadius * 1.5f;
            piece.mCustomPieces[0] = (float)2;
            piece.SetupPieceCollision();
            piece.AddHeightToCollisions(piece.mPieceStatus);
        }

        /// <summary>
        /// Only the three boss types restore state for a checkpoint. Nothing happens without a
        /// board or inside the editor.
        /// </summary>
        public virtual void InitPieceFromCheckPoint(int checkpointNo)
        {
            if (mGameBoard == null)
                return;

            if (mGameBoard.IsInEditor())
                return;

            switch (mPieceType)
            {
                case PieceType.Enemy_Boss2:
                    InitBoss2FromCheckpoint(checkpointNo);
                    break;
                case PieceType.Enemy_Boss3:
                    InitBoss3FromCheckpoint(checkpointNo);
                    break;
                case PieceType.Enemy_Boss4:
                    InitBoss4FromCheckpoint(checkpointNo);
                    break;
            }
        }

        /// <summary>
        /// Runs per piece when its type needs runtime setup. Inside the editor it returns at once,
        /// so no particles, spawned bombs or enemy balls appear there. Each particle emitter sits
        /// at mPos scaled by 1 plus a multiple of the ball radius, plus mHeight, plus
        /// mRayCastHeight divided by the board scale, which lifts it above the piece along mPos.
        /// </summary>
        public virtual void InitCustomPiece(int idx)
        {
            if (mGameBoard.IsInEditor())
                return;

            switch (mPieceType)
            {
                case PieceType.SpeedUpBlock:
                    // The integer argument before the owner differs by type, for example 0 here
                    // and 1 for EndPoint. It is passed straight to the particle manager as a
                    // variant.
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.SpeedArrow, mPos * (1 + mGameBoard.mBallRadius * 0.5f + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.CheckPoint:
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.CheckPoint, mPos * (1 + mGameBoard.mBallRadius * 0.5f + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.EndPoint:
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.CheckPoint, mPos * (1 + mGameBoard.mBallRadius * 0.5f + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 1, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                // Slot 0 holds the blob's state, with the spawn position kept as its origin. The
                // blob starts inactive with a zero timer.
                case PieceType.Enemy_RedBlob:
                    mCustomPieces = new List<Object>();
                    RedEnemyBlobInfo biData = new RedEnemyBlobInfo();
                    biData.mActive = false;
                    biData.mOriginPosition = this.mPos;
                    biData.mTimer = 0;
                    mCustomPieces.Add(biData);

                    mLineCollisions = sNewLineCollisions;

                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.GreenBlob, mPos * (1 + mGameBoard.mBallRadius * 0.25f + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 1, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.Enemy_Sucker:
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Sucker, mPos * (1 + mGameBoard.mBallRadius * 0.5f + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                // The bomber slots are: [0] float, [1] float, [2] spawn position, [3] int, [4] the
                // bomb piece, [5] float. Code that reads these slots depends on this order.
                case PieceType.Enemy_Bomber:
                    mPieceStatus = 1;

                    mCustomPieces = new List<Object>();
                    mCustomPieces.Add(0f);
                    mCustomPieces.Add(0f);
                    mCustomPieces.Add(mPos);
                    mCustomPieces.Add((int)0);

                    // The bomb is appended to the board's piece list, so board-wide searches such
                    // as GetClosestObject and GetObjectAtIndex can return it. The bomber also
                    // keeps a direct reference to it in slot 4.
                    Pieces bomb = new Pieces();
                    bomb.Setup(mGame, mGameBoard);
                    bomb.mPos = mPos;
                    bomb.mPieceType = PieceType.Projectile_Bomb;
                    bomb.mPieceStatus = -1;
                    bomb.mLineCollisions = sNewLineCollisions;
                    bomb.mCustomPieces = new List<Object>();
                    bomb.mCustomPieces.Add(0f);
                    bomb.mCustomPieces.Add(0f);
                    mGameBoard.mArbitraryObjects.Add(bomb);

                    mCustomPieces.Add(bomb);
                    mCustomPieces.Add(0f);

                    // The bomber moves one ball radius along mRot only after slot 2 captured the
                    // original position, so slot 2 keeps the spawn point.
                    mPos += mRot * mGameBoard.mBallRadius;
                    mLineCollisions = sNewLineCollisions;
                    break;

                case PieceType.Item_1Up:
                    // The item types share this lift of one full ball radius and differ only in
                    // the variant number passed on: 5, 0, 6, 1, 2 (two bomb types), 4 and 3.
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Item, mPos * (1 + mGameBoard.mBallRadius * 1 + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 5, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.Item_Heart:
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Item, mPos * (1 + mGameBoard.mBallRadius * 1 + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.Item_Clock:
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Item, mPos * (1 + mGameBoard.mBallRadius * 1 + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 6, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.Item_Grow:
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Item, mPos * (1 + mGameBoard.mBallRadius * 1 + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 1, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.Item_Bomb:
                case PieceType.Item_BombAudioB:
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Item, mPos * (1 + mGameBoard.mBallRadius * 1 + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.Item_Boom:
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Item, mPos * (1 + mGameBoard.mBallRadius * 1 + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 4, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.Item_FlameThrower:
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Item, mPos * (1 + mGameBoard.mBallRadius * 1 + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 3, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.TriggerOncePlateRed:
                case PieceType.TriggerOncePlateGreen:
                case PieceType.TogglePlateRed:
                case PieceType.TogglePlateGreen:
                case PieceType.OrderPlateGray:
                case PieceType.OrderPlateGreen:
                case PieceType.OrderPlateRed:
                case PieceType.MPToggleGreen:
                case PieceType.MPToggleRed:
                    // Every plate and toggle type listed above gets the same ToggleCircle emitter,
                    // raised half a ball radius.
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ToggleCircle, mPos * (1 + mGameBoard.mBallRadius * 0.5f + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.SpikeBall:
                    // Registers an enemy ball of 1.9 ball radii with the ball system. UpdateBall
                    // runs once with a 0.01 step before the floor heights, spike flag, speed,
                    // position and rotation are assigned.
                    Ball ballSys = mGameBoard.mBallSystem.AddEnemyBall(mGameBoard.mBallRadius * 1.9f, mPieceType);
                    ballSys.UpdateBall(0.01f, 0, null);
                    ballSys.mFloorPosition = mHeight;
                    ballSys.mFloorClampPosition = mHeight;
                    ballSys.mEnemyBallSpike = true;
                    ballSys.mBallVX = 10.0f;
                    ballSys.mPlayerPosition = mPos;
                    ballSys.mPlayerRotation = mRot;
                    break;

                // This runs only on a board other than the main board. It searches the main board
                // for a BarrelProtectMatch within one ball radius, compared as squared lengths.
                // Each match replaces the list, so the last match in list order is the one stored
                // in slot 0.
                case PieceType.BarrelProtected:
                    if (mGameBoard != mGame.mMainGameBoard)
                    {
                        GameBoard gBoard = mGame.mMainGameBoard;
                        foreach (Pieces p in gBoard.mArbitraryObjects)
                        {
                            if (p.mPieceType == PieceType.BarrelProtectMatch)
                            {
                                Vector3 vDiff = p.mPos - mPos;
                                if (vDiff.LengthSquared() < mGameBoard.mBallRadius * mGameBoard.mBallRadius)
                                {
                                    mCustomPieces = new List<Object>();
                                    mCustomPieces.Add(p);
                                }
                            }
                        }
                    }
                    break;

                case PieceType.BarrelProtectMatch:
                    // This is the mirror of the case above. A match on another board writes itself
                    // into slot 0 of each nearby BarrelProtected on the main board, replacing that
                    // barrel's list.
                    if (mGameBoard != mGame.mMainGameBoard)
                    {
                        GameBoard mainBoard = mGame.mMainGameBoard;
                        foreach (Pieces p in mainBoard.mArbitraryObjects)
                        {
                            if (p.mPieceType == PieceType.BarrelProtected)
                            {
                                if ((p.mPos - mPos).LengthSquared() < mGameBoard.mBallRadius * mGameBoard.mBallRadius)
                                {
                                    p.mCustomPieces = new List<Object>();
                                    p.mCustomPieces.Add(this);
                                }
                            }
                        }
                    }
                    break;

                case PieceType.Magnet:
                case PieceType.Projectile_Bomb:
                case PieceType.Projectile_AirFire:
                    break;

                case PieceType.Floor_TimedDisappear:
                    // Each such floor advances the board counter by one and wraps it by
                    // subtracting 5 once it exceeds 4.5. Starting from 0, successive floors store
                    // 1, 2, 3, 4, 0, 1. The value is kept in slot 0.
                    mPieceStatus = 0;

                    mGameBoard.mFloorDisappearTimer++;
                    if (mGameBoard.mFloorDisappearTimer > 4.5f) mGameBoard.mFloorDisappearTimer -= 5;
                    mCustomPieces = new List<Object>();
                    mCustomPieces.Add(mGameBoard.mFloorDisappearTimer);
                    break;

                case PieceType.Blockade:
                case PieceType.SuperBreakBlock:
                    break;

                case PieceType.DisintegrateFloor:
                    mPieceStatus = 1;
                    break;

                case PieceType.ArrowPassageBlock:
                    // The piece starts with status 0 and a single float slot set to 0.
                    mPieceStatus = 0;

                    mCustomPieces = new List<Object>();
                    mCustomPieces.Add(0f);
                    break;

                case PieceType.MPPlayerBlock:
                    mPieceStatus = 0;
                    break;

                case PieceType.BoostBlock:
                case PieceType.BoostBlockOrb:
                case PieceType.BarrelExplode:
                    break;

                case PieceType.ArrowBlockFloor:
                case PieceType.ArrowBlockFloorStart:
                    // The piece starts with status 1 and two boolean slots that both start false.
                    mPieceStatus = 1;

                    mCustomPieces = new List<Object>();
                    mCustomPieces.Add(false);
                    mCustomPieces.Add(false);
                    break;

                case PieceType.PuzzleSlideBlock:
                    // The slide block slots are: [0] float, [1] int, [2] start position, [3] start
                    // rotation, [4] int, [5] float. The board's shuffle setup runs whenever no
                    // shuffles have been recorded yet.
                    mCustomPieces = new List<Object>();
                    mCustomPieces.Add((float)0);
                    mCustomPieces.Add((int)0);
                    mCustomPieces.Add(mPos);
                    mCustomPieces.Add(mRot);
                    mCustomPieces.Add((int)0);
                    mCustomPieces.Add((float)0);

                    if (mGameBoard.mNumPuzzleShuffles == 0)
                        mGameBoard.SetupShufflePuzzle();
                    break;
                case PieceType.SlidingRockBlock:
                case PieceType.SlidingIceBlock:
                    // The slide block starts at status 0 with three zero vectors followed by a
                    // zero float.
                    mPieceStatus = 0;

                    mCustomPieces = new List<Object>();
                    mCustomPieces.Add(Vector3.Zero);
                    mCustomPieces.Add(Vector3.Zero);
                    mCustomPieces.Add(Vector3.Zero);
                    mCustomPieces.Add((float)0);
                    break;

                case PieceType.ToggleCounter:
                    // Status becomes the number of ToggleCounter pieces ahead of this one in the
                    // list, so counters are numbered 0, 1, 2 in list order. If this piece is not
                    // in the list, every counter is counted.
                    mPieceStatus = 0;
                    foreach (Pieces p in mGameBoard.mArbitraryObjects)
                    {
                        if (p == this)
                            break;

                        if (p.mPieceType == PieceType.ToggleCounter)
                            mPieceStatus++;
                    }
                    break;
                    
                case PieceType.Transition_Moon1:
                case PieceType.Transition_Moon2:
                case PieceType.Transition_Planet:
                    // Unlike the other emitters, this lift omits mHeight and passes variant 2.
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.CheckPoint, mPos * (1 + mGameBoard.mBallRadius * 0.5f + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.Portal:
                    break;

                case PieceType.PortalMachine:
                    // The portal machine starts at status 0 with a full life bar of 3 out of 3.
                    // Its particle emitter is 2.5 ball radii wide.
                    mPieceStatus = 0;
                    mLifeBarTotal = 3;
                    mLifeBarValue = 3;
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PortalParticles, mPos * (1 + mGameBoard.mBallRadius * 1.2f + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius * 2.5f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;

                case PieceType.CritterFloor:
                    mLineCollisions = sNewLineCollisions;
                    break;

                case PieceType.RotatePoint:
                case PieceType.RotatePointFast:
                case PieceType.RotatePointReverse:
                case PieceType.CritterPoint:
                case PieceType.Enemy_FlameThrower:
                case PieceType.Item_Fire:
                case PieceType.Enemy_Shooter:
                case PieceType.Enemy_CritterGrabber:
                case PieceType.PushPuzzleBlock:
                case PieceType.CrystalMedium:
                case PieceType.CrystalLarge:
                case PieceType.RotateMovePoint:
                case PieceType.RotateMoveButton:
                case PieceType.Particle_Fire:
                case PieceType.Particle_Door_Firework:
                case PieceType.Particle_Sparkle:
                case PieceType.Tutorial1:
                case PieceType.Tutorial2:
                case PieceType.Tutorial3:
                case PieceType.Tutorial4:
                case PieceType.Tutorial5:
                case PieceType.Tutorial6:
                case PieceType.Tutorial7:
                case PieceType.MiniBoss1:
                case PieceType.CheckpointDir:
                case PieceType.CrystalBlueSlope:
                case PieceType.CameraPoint:
                case PieceType.CameraRotate:
                case PieceType.Item_Key_Red:
                case PieceType.Item_Key_Green:
                case PieceType.Item_Key_Blue:
                case PieceType.PinballBouncer:
                    break;

                case PieceType.Enemy_Boss1:
                    break;

                case PieceType.Enemy_Boss2:
                    InitializeBoss2();
                    break;

                case PieceType.Enemy_Boss3:
                    InitializeBoss3();
                    break;

                case PieceType.Enemy_Boss4:
                    InitializeBoss4();
                    break;
            }
        }

        /// <summary>
        /// Maps the board-local direction to world space by scaling it by (1 + mHeight) and the
        /// board scale, then adding the board centre. For example, mPos (0,1,0), mHeight 0.1, scale
        /// 10 and centre (5,0,0) give (5,11,0).
        /// </summary>
        public Vector3 GetAbsolutePosition()
        {
            return mPos * (1 + mHeight) * mGameBoard.mScale + mGameBoard.mCenterPos;
        }

        /// <summary>
        /// Picks the nearest player by squared distance. A player not in the Normal state gets (20
        /// ball radii) squared added. With radius 1 that is 400, so a Normal player 19 away (361)
        /// beats a non-Normal one at distance 0. Returns 0 when there are no players or none is
        /// nearer than 1e6 squared.
        /// </summary>
        public int GetClosestPlayerIdx(Vector3 pos)
        {
            float vDist = 1000000.0f;
            int playerNo = 0;

            for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
            {
                float curDist = (mGameBoard.GetBallAtIndex(i).mPlayerPosition - pos).LengthSquared();
                if (mGameBoard.GetBallAtIndex(i).mState != Ball.BallState.Normal)
                    curDist += mGameBoard.mBallRadius * 20 * mGameBoard.mBallRadius * 20;

                if (curDist < vDist)
                {
                    vDist = curDist;
                    playerNo = i;
                }
            }

            return playerNo;
        }

        /// <summary>
        /// Removes the part of mRot along mPos so the heading becomes tangent to the sphere. For
        /// mPos (0,1,0) and mRot (1,1,0), the first cross gives (0,0,-1) and the second gives
        /// (1,0,0). The result is not normalized and becomes zero if mRot is parallel to mPos.
        /// </summary>
        private void FixRotation()
        {
            Vector3 cross = Vector3.Cross(mPos, mRot);
            mRot = Vector3.Cross(cross, mPos);
        }

        protected void BallHeightArea(float height, float heightScale, float widthScale, bool clamp)
        {
            // Only while the height is strictly between 0 and heightScale ball radii. Outside that
            // range, no player's mBossHeight is changed.
            if (height > 0 && height < mGameBoard.mBallRadius * heightScale)
            {
                for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                {
                    Vector3 vDist = mGameBoard.GetBallAtIndex(i).mPlayerPosition - mPos;
                    float vLen = vDist.Length();
                    float maxDist = mGameBoard.mBallRadius * widthScale;

                    if (vLen == 0)
                    {
                        vDist = mRot;
                        vLen = 0.01f;
                    }
                    if (vLen < maxDist)
                    {
                        // The value grows by 4 per ball radius inside the edge and is capped at 3.
                        // With radius 1 and widthScale 2, a distance of 1.8 gives 1.8, and a
                        // distance of 1.5 already reaches the cap. A ball exactly at mPos is
                        // treated as 0.01 away.
                        float heightMultiplier = (1 + 4 * ((maxDist - vLen) / mGameBoard.mBallRadius));
                        heightMultiplier = Math.Min(heightMultiplier, 3);
                        mGameBoard.GetBallAtIndex(i).mBossHeight = heightMultiplier;
                    }
                    else
                    {
                        mGameBoard.GetBallAtIndex(i).mBossHeight = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a bit mask of the players inside the exclusion circle, with player i setting bit
        /// 1 &lt;&lt; i. Players 0 and 2 give 5. The mask is 0 when the height is outside the
        /// range.
        /// </summary>
        protected int PreventBallClip(float height, float heightScale, float widthScale, bool clamp)
        {
            int playerHitBits = 0;
            if (height > 0 && height < mGameBoard.mBallRadius * heightScale)
            {
                // The circle shrinks linearly as the height rises. For example, radius 1,
                // heightScale 2 and height 0.5 give normScale 0.75, and widthScale 1.2 then gives
                // maxDist 0.9.
                float normScale = (mGameBoard.mBallRadius * heightScale - height) / (mGameBoard.mBallRadius * heightScale);
                for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                {
                    Vector3 vDist = mGameBoard.GetBallAtIndex(i).mPlayerPosition - mPos;
                    float vLen = vDist.Length();
                    float maxDist = mGameBoard.mBallRadius * widthScale * normScale;

                    if (vLen == 0)
                    {
                        vDist = mRot;
                        vLen = 0.01f;
                    }
                    if (vLen < maxDist && vLen > 0)
                    {
                        vDist.Normalize();
                        if (clamp)
                        {
                            // With clamp set, the ball is placed exactly on the circle edge along
                            // the line from this piece. Without clamp, the ball is only reported
                            // in the mask.
                            mGameBoard.GetBallAtIndex(i).mPlayerPosition = mPos + vDist * maxDist;
                        }
                        playerHitBits = playerHitBits | (1 << i);
                    }
                }
            }

            return playerHitBits;
        }

        /// <summary>
        /// Spawns a piece of the given type at pos, facing this piece's rotation. Setup and
        /// collision setup run in that order, and the piece is then appended to the board list.
        /// </summary>
        protected void DropPiece(PieceType ptype, Vector3 pos)
        {
            Pieces piece = new Pieces();
            piece.mPos = pos;
            piece.mRot = mRot;
            piece.mPieceType = ptype;
            piece.Setup(mGame, mGameBoard);
            piece.SetupPieceCollision();

            mGameBoard.mArbitraryObjects.Add(piece);
        }

        /// <summary>
        /// Samples points from src toward dest, one spacing apart, with the final step landing
        /// exactly on dest. The starting point itself is never tested. For a 10-unit line with
        /// spacing 3, the samples are at 3, 6, 9 and 10. Spacing must be positive for the walk to
        /// reach dest.
        /// </summary>
        protected bool HurtPlayerLine(Vector3 src, Vector3 dest, float spacing, float jumpHeight, float radiusMultiplier)
        {
            bool retVal = false;
            while ((src - dest).LengthSquared() > float.Epsilon)
            {
                Vector3 vDir = dest - src;
                float vDist = vDir.Length();
                vDir.Normalize();

                if (vDist < spacing)
                {
                    src = dest;
                }
                else
                {
                    src = src + vDir * spacing;
                }

                for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                {
                    Vector3 dist = mGameBoard.GetBallAtIndex(i).mPlayerPosition - src;
                    // A player is hurt at a sample when within radiusMultiplier ball radii, less
                    // than jumpHeight above the floor, and in the Normal state. The loop does not
                    // stop on a hit, so the same player can be hurt at several samples in one
                    // call.
                    if (dist.LengthSquared() < mGameBoard.mBallRadius * mGameBoard.mBallRadius * radiusMultiplier * radiusMultiplier
                        && mGameBoard.GetBallAtIndex(i).mBallZ - mGameBoard.GetBallAtIndex(i).mFloorPosition < jumpHeight
                        && mGameBoard.GetBallAtIndex(i).mState == Ball.BallState.Normal)
                    {
                        mGameBoard.GetBallAtIndex(i).HurtPlayer(2, mPieceType);
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same turn as the three-argument overload, with the matrix always updated afterwards.
        /// </summary>
        public void FaceDirection(float time, Vector3 rotation)
        {
            FaceDirection(time, rotation, true);
        }

        /// <summary>
        /// Turns mRot about mPos toward the heading cross(mPos, rotation), which is rotation turned
        /// a quarter around mPos. The step is the signed angle difference times time times 8, so
        /// time 0.0625 closes half the gap, for example 90 degrees becomes a 45 degree turn. Inputs
        /// with squared length up to 0.001 are ignored.
        /// </summary>
        public void FaceDirection(float time, Vector3 rotation, bool updateMatrix)
        {
            if (rotation.LengthSquared() > 0.001f)
            {
                rotation.Normalize();
                rotation = -Vector3.Cross(rotation, mPos);

                Vector3 lRot = Vector3.Cross(mPos, mRot);

                Vector2 angVector = new Vector2(Vector3.Dot(rotation, mRot), Vector3.Dot(rotation, lRot));
                // Atan2 of the target's components along mRot and along cross(mPos, mRot) gives a
                // signed angle in the range minus pi to pi. The turn therefore always takes the
                // shorter way round.
                float angDif = Convert.ToSingle(Math.Atan2(angVector.Y, angVector.X));

                mRot = Vector3.Transform(mRot, Matrix.CreateFromAxisAngle(mPos, angDif * time * 8));

                if (updateMatrix)
                    UpdateMatrix();
            }
        }

        /// <summary>
        /// Creates an emitter of the given type using the same lift formula as InitCustomPiece,
        /// with variant 0. Height and size are both given in ball radii.
        /// </summary>
        public void CreateParticles(ParticleSystem.ParticleTypes pType, float height, float scale)
        {
            mGame.mParticleManager.CreateParticleSystem(pType, mPos * (1 + mGameBoard.mBallRadius * height + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius * scale, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
        }
    }
}
