/*
 * Plays sounds for a board piece through the game's audio manager, swaps its collision lines when
 * a door opens, and scales its position. Each sound method builds an instance from the piece's
 * rotation, heights and board, starts it and returns it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace WindowsGame1
{
    public partial class Pieces
    {
        public void DoorOpen()
        {
            mLineCollisions = Pieces.sNewLineCollisions;
            mPieceType = Pieces.PieceType.None;
        }

        public AudioManager.SoundInstance PlaySound(AudioManager.SoundName sound)
        {
            AudioManager.SoundInstance si = mGameBoard.mGame.mAudioManager.SetupSound(sound, mPos, mRot, mHeight, mRayCastHeight, mGameBoard);
            mGameBoard.mGame.mAudioManager.Play(si);
            return si;
        }

        public AudioManager.SoundInstance PlaySound(AudioManager.SoundName sound, Vector3 pos)
        {
            // Only the position is replaced; rotation and heights still come from the piece.
            AudioManager.SoundInstance si = mGameBoard.mGame.mAudioManager.SetupSound(sound, pos, mRot, mHeight, mRayCastHeight, mGameBoard);
            mGameBoard.mGame.mAudioManager.Play(si);
            return si;
        }

        public AudioManager.SoundInstance PlaySoundPanned(AudioManager.SoundName sound, int playerNo)
        {
            // The ball at playerNo supplies the pan direction.
            AudioManager.SoundInstance si = mGameBoard.mGame.mAudioManager.SetupSound(sound, mPos, mRot, mHeight, mRayCastHeight, mGameBoard, mGameBoard.GetBallAtIndex(playerNo).GetAudioDirection());
            mGameBoard.mGame.mAudioManager.Play(si);
            return si;
        }

        public Vector3 GetCalcPos()
        {
            // With radius 0.5, height 0.25, ray-cast height 25 and scale 100, the factor is 1 +
            // 0.5 + 0.25 + 0.25 = 1.75; the float casts prevent integer division.
            return mPos * (1.0f + mGameBoard.mBallRadius + mHeight + ((float)mRayCastHeight / (float)mGameBoard.mScale));
        }
    }
}
