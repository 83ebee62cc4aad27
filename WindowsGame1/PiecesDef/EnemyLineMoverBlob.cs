/*
 * An enemy piece that drives along the board's enemy move lines on the sphere and draws a spinning
 * wheel and a body. When it has no current line, Update searches every EnemyMoveLine for the
 * nearest start and end points. It either continues from a line beginning at its position, or
 * reverses direction and first spins in place. While turning it plays a turning sound, and while
 * driving an engine sound, accelerating along the line. All movement and audio state lives in
 * mInfo, and both sounds are stopped whenever mLineCollisions is empty.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace WindowsGame1.PiecesDef
{
    class EnemyLineMoverBlob : Pieces
    {
        /// <summary>
        /// Per-piece movement state. mRatio is progress from 0 to 1 along mCLine, and mFindFrom
        /// true means travelling from mFrom to mTo. mTurnPosition counts down from 1 to 0 while the
        /// piece spins round.
        /// </summary>
        struct EnemyLineMoverInfo
        {
            public CurvedSpheres.CurvedLine mCLine;
            public float mRatio;
            public bool mFindFrom;
            public float mRollPosition;
            public float mTurnPosition;
            public float mSpeed;

            public AudioManager.SoundInstance mTurningAudio;
            public AudioManager.SoundInstance mEngineAudio;
        }
        EnemyLineMoverInfo mInfo;

        /// <summary>
        /// In the editor the struct keeps its default values (null lines, zero numbers, mFindFrom
        /// false).
        /// </summary>
        public override void InitCustomPiece(int idx)
        {
            if (mGameBoard.IsInEditor())
                return;

            mInfo.mCLine = null;
            mInfo.mRatio = 0;
            mInfo.mSpeed = 0;
            mInfo.mFindFrom = true;
            mInfo.mRollPosition = 0;
            mInfo.mTurnPosition = 0;
            mInfo.mTurningAudio = null;
            mInfo.mEngineAudio = null;
        }

        public override void DrawPiece(Render graphics, float alpha, int playerNo, int pieceIdx)
        {
            if (mGameBoard.IsInEditor())
            {
                base.DrawPiece(graphics, alpha, playerNo, pieceIdx);
                return;
            }

            if (mLineCollisions.Count == 0)
                return;

            mGame.mArtManager.SetAlpha(alpha);
            // The wheel is rolled about its local X axis by mRollPosition and offset from the body
            // before mMatrix places it on the board.
            mGame.mArtManager.SetWorld(Matrix.CreateRotationX(mInfo.mRollPosition) * Matrix.CreateTranslation(0, 0.4f, -0.5f) * mMatrix);
            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyParasiteWheel, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);

            mGame.mArtManager.SetWorld(mMatrix);
            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyParasite2Body, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
        }

        public override void Update(float time)
        {
            if (mLineCollisions.Count == 0)
            {
                if (mInfo.mTurningAudio != null)
                {
                    mGame.mAudioManager.Stop(mInfo.mTurningAudio, false);
                    mInfo.mTurningAudio = null;
                }
                if (mInfo.mEngineAudio != null)
                {
                    mGame.mAudioManager.Stop(mInfo.mEngineAudio, false);
                    mInfo.mEngineAudio = null;
                }
                return;
            }

            // A search happens only at start-up or after the previous line was finished, which
            // sets mCLine back to null.
            if (mInfo.mCLine == null)
            {
                float closestFrom = 100000;
                float closestTo = 100000;
                CurvedSpheres.CurvedLine fromCLine = null;
                CurvedSpheres.CurvedLine toCLine = null;
                for (int i = 0; i < mGameBoard.mCurvedSpheres.mCurvedLines.Count; i++)
                {
                    CurvedSpheres.CurvedLine cline = mGameBoard.mCurvedSpheres.mCurvedLines[i];
                    if (cline.mPieceType != PieceType.EnemyMoveLine)
                        continue;

                    // Squared distances are compared against the squared ball radius, so no square
                    // root is needed.
                    float fd = (cline.mFrom - mPos).LengthSquared();
                    float td = (cline.mTo - mPos).LengthSquared();

                    if (fd < closestFrom)
                    {
                        closestFrom = fd;
                        fromCLine = cline;
                    }

                    if (td < closestTo)
                    {
                        closestTo = td;
                        toCLine = cline;
                    }
                }

                // If no line starts within one ball radius of the piece, it takes the nearest line
                // ending here instead. It flips direction and restarts from zero speed with a full
                // turn.
                if (mInfo.mFindFrom)
                {
                    if (closestFrom < mGameBoard.mBallRadius * mGameBoard.mBallRadius)
                    {
                        mInfo.mCLine = fromCLine;
                    }
                    else
                    {
                        mInfo.mCLine = toCLine;
                        mInfo.mFindFrom = false;
                        mInfo.mTurnPosition = 1.0f;
                        mInfo.mSpeed = 0;
                    }
                }
                else if (!mInfo.mFindFrom)
                {
                    if (closestTo < mGameBoard.mBallRadius * mGameBoard.mBallRadius)
                    {
                        mInfo.mCLine = toCLine;
                    }
                    else
                    {
                        mInfo.mCLine = fromCLine;
                        mInfo.mFindFrom = true;
                        mInfo.mTurnPosition = 1.0f;
                        mInfo.mSpeed = 0;
                    }
                }
                // A newly chosen line is always entered at its beginning for the current
                // direction.
                mInfo.mRatio = 0;
            }

            if (mInfo.mTurnPosition > 0.0f)
            {
                if (mInfo.mTurningAudio == null)
                {
                    mInfo.mTurningAudio = PlaySound(AudioManager.SoundName.ParasiteTurning);
                }

                if (mInfo.mEngineAudio != null)
                {
                    mGame.mAudioManager.Stop(mInfo.mEngineAudio, false);
                    mInfo.mEngineAudio = null;
                }

                // mTurnPosition falls by 2 per time unit, so a turn lasts 0.5 time units. At 2π
                // radians per time unit about the surface normal, the piece rotates by about π,
                // which is a half turn.
                mInfo.mTurnPosition = Math.Max(0.0f, mInfo.mTurnPosition - time * 2.0f);
                mRot = Vector3.Transform(mRot, Matrix.CreateFromAxisAngle(mPos, time * 2.0f * 3.1415f));
            }
            else if (mInfo.mCLine != null)
            {
                if (mInfo.mTurningAudio != null)
                {
                    mGame.mAudioManager.Stop(mInfo.mTurningAudio, false);
                    mInfo.mTurningAudio = null;
                }

                if (mInfo.mEngineAudio == null)
                {
                    mInfo.mEngineAudio = PlaySound(AudioManager.SoundName.ParasiteEngine);
                }
                mGame.mAudioManager.UpdateSoundPos(mInfo.mEngineAudio, GetCalcPos(), mRot, mPos, mGameBoard);
                // Speed runs from 0 to 1, so the sound parameter runs from 0 to 15.
                mGame.mAudioManager.SetLocal(mInfo.mEngineAudio, "Parasite Speed", mInfo.mSpeed * 15);

                // Progress uses the speed from before this step's acceleration. Speed reaches 1
                // after 0.5 time units, so any line takes at least one time unit whatever its
                // length.
                mInfo.mRatio = Math.Min(mInfo.mRatio + time * mInfo.mSpeed, 1.0f);
                mInfo.mSpeed = Math.Min(mInfo.mSpeed + time * 2.0f, 1.0f);

                // Roll is scaled by line length so wheel spin follows distance travelled. For
                // example, length 0.1, speed 1 and time 0.016 add 0.08 radians.
                mInfo.mRollPosition += mInfo.mSpeed * time * (mInfo.mCLine.mTo - mInfo.mCLine.mFrom).Length() * 50;

                if (mInfo.mFindFrom)
                {
                    // Linear blend between the two endpoints; the opposite branch swaps them for
                    // the reverse direction.
                    mPos = mInfo.mCLine.mFrom * (1.0f - mInfo.mRatio) + mInfo.mCLine.mTo * mInfo.mRatio;
                    mRot = mInfo.mCLine.mFrom - mInfo.mCLine.mTo;
                }
                else
                {
                    mPos = mInfo.mCLine.mTo * (1.0f - mInfo.mRatio) + mInfo.mCLine.mFrom * mInfo.mRatio;
                    mRot = mInfo.mCLine.mTo - mInfo.mCLine.mFrom;
                }

                // The straight blend cuts inside the sphere, and normalising pushes the position
                // back onto the unit surface.
                mPos.Normalize();
                mRot.Normalize();
                // The cross product gives a vector perpendicular to both the line direction and
                // the surface normal.
                mRot = Vector3.Cross(mRot, mPos);

                UpdatePieceCollision(mPos);

                // Math.Min clamps progress to exactly 1.0, so this equality reliably detects the
                // end of the line.
                if (mInfo.mRatio == 1.0f)
                {
                    mInfo.mCLine = null;
                }
            }

            UpdateMatrix();

            if (mLineCollisions.Count > 0)
            {
                // A light particle is emitted every update at a fixed offset in the piece's local
                // space.
                Vector3 pos = Vector3.Transform(new Vector3(0.0f, 1.2f, 0.3f), mMatrix);
                mGameBoard.mRenderPieceSystem.AddLightParticle(pos, 0.04f);
            }
        }
    }
}
