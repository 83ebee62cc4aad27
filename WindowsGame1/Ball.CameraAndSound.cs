/*
 * Handles the ball's orientation vectors, the automatic camera pan and the ball's sounds and
 * rumble. mPlayerPosition serves as the surface normal and rotation axis. CorrectRotationVector
 * keeps mPlayerRotation tangent to it, and AutoCameraUpdate turns that tangent around it by
 * mCameraRotate to get mPlayerCameraRotation, which the up and rotate getters expose. The rolling
 * sound cues are created on demand, re-parameterised each call and released when the speed drops
 * to zero. The PlaySound variants differ only in which position and SoundDirection they hand to
 * the audio manager.
 */
namespace WindowsGame1
{
    using System;
    using Microsoft.Xna.Framework;

    public partial class Ball
    {
        /// <summary>
        /// Rotates p around the axis vt by angle a in the right-handed sense, e.g. vt=(0,0,1),
        /// p=(1,0,0) gives (cos a, sin a, 0). Nothing is divided by |vt|², so the result is scaled
        /// by the axis's squared length and is a pure rotation only when vt has unit length.
        /// </summary>
        public static Vector3 RotateAroundVector(Vector3 p, Vector3 vt, float a)
        {
            Vector3 result = default(Vector3);
            float x = vt.X;
            float y = vt.Y;
            float z = vt.Z;
            float cosA = (float)Math.Cos(a);
            float sinA = (float)Math.Sin(a);
            result.X = x * (x * p.X + y * p.Y + z * p.Z) + (p.X * (y * y + z * z) - x * (y * p.Y + z * p.Z)) * cosA + (float)Math.Sqrt(x * x + y * y + z * z) * (-z * p.Y + y * p.Z) * sinA;
            result.Y = y * (x * p.X + y * p.Y + z * p.Z) + (p.Y * (x * x + z * z) - y * (x * p.X + z * p.Z)) * cosA + (float)Math.Sqrt(x * x + y * y + z * z) * (z * p.X - x * p.Z) * sinA;
            result.Z = z * (x * p.X + y * p.Y + z * p.Z) + (p.Z * (x * x + y * y) - z * (x * p.X + y * p.Y)) * cosA + (float)Math.Sqrt(x * x + y * y + z * z) * (-y * p.X + x * p.Y) * sinA;
            return result;
        }

        public Vector3 GetLookFromNormalVector()
        {
            return this.mPlayerPosition;
        }

        public Vector3 GetUpVector()
        {
            // Equal to Cross(mPlayerPosition, mPlayerRotation), perpendicular to both the surface
            // normal and the facing direction.
            return -Vector3.Cross(this.mPlayerRotation, this.mPlayerPosition);
        }

        public Vector3 GetUpCameraVector()
        {
            // Same as GetUpVector but built from the camera's rotated facing vector.
            return -Vector3.Cross(this.mPlayerCameraRotation, this.mPlayerPosition);
        }

        public Vector3 GetRotateVector()
        {
            return this.mPlayerRotation;
        }

        public Vector3 GetRotateCameraVector()
        {
            return this.mPlayerCameraRotation;
        }

        /// <summary>
        /// Removes any part of mPlayerRotation along mPlayerPosition and renormalises it, so drift
        /// from repeated updates cannot tilt the facing vector off the tangent plane.
        /// </summary>
        private void CorrectRotationVector()
        {
            Vector3 tangent = new Vector3(0f, 0f, 0f);
            // The X axis is used as the helper unless the position is within about 26 degrees of
            // ±X. In that case their cross product would be short and numerically poor, so the Y
            // axis is used instead.
            if (Vector3.Dot(new Vector3(1f, 0f, 0f), this.mPlayerPosition) < 0.9f && Vector3.Dot(new Vector3(1f, 0f, 0f), this.mPlayerPosition) > -0.9f)
            {
                tangent = Vector3.Cross(this.mPlayerPosition, new Vector3(1f, 0f, 0f));
            }
            else
            {
                tangent = Vector3.Cross(this.mPlayerPosition, new Vector3(0f, 1f, 0f));
            }
            // When mPlayerPosition has unit length, bitangent is perpendicular to both vectors and
            // has the same length as tangent. The projection below is then only scaled uniformly,
            // and the normalize step afterwards undoes that scaling.
            Vector3 bitangent = Vector3.Cross(this.mPlayerPosition, tangent);
            // Projection onto the tangent plane. If mPlayerRotation is parallel to
            // mPlayerPosition, this yields the zero vector before the normalisation below.
            this.mPlayerRotation = Vector3.Dot(this.mPlayerRotation, tangent) * tangent + Vector3.Dot(this.mPlayerRotation, bitangent) * bitangent;
            this.NaNCheck(0);
            this.mPlayerRotation.Normalize();
            this.NaNCheck(1);
        }

        public bool IsPaused()
        {
            // A character dialog pauses the ball regardless of state. Otherwise only Normal,
            // BombTicker, SuckedIn and SuckedInAlready count as running.
            return this.mBoard.mCharacterDialog != null || (this.mState != BallState.Normal && this.mState != BallState.BombTicker && this.mState != BallState.SuckedInAlready && this.mState != BallState.SuckedIn);
        }


        /// <summary>
        /// Advances an active camera pan toward mCameraDestination and then rebuilds
        /// mPlayerCameraRotation. Without a pan, mCameraRotate just follows mBallRotate and the
        /// camera vector is left as is.
        /// </summary>
        private void AutoCameraUpdate(float time, float spinRadius)
        {
            float panOffset = 0f;
            if (this.mCameraPan > 0f)
            {
                switch (this.mState)
                {
                    case BallState.EndStart:
                    case BallState.EndWaitForOtherPlayer:
                    case BallState.Ending:
                    case BallState.EndBallLaunch_Bonus_Done:
                    case BallState.EndBallLaunch_NoBonus:
                    case BallState.EndBallLaunch_Stop:
                    case BallState.Teleport:
                        // These end-of-level and teleport states play the pan at 75% speed.
                        time *= 0.75f;
                        break;
                }
                // mCameraPan counts down from its start toward 0, slower for bigger pans. With
                // destination 1 and time 0.1 it drops by 0.15/2 = 0.075, and it is clamped at 0.
                this.mCameraPan = Math.Max(this.mCameraPan - 1.5f * time / (Math.Abs(this.mCameraDestination) / 1f + 1f), 0f);
                float panProgress = 1f - this.mCameraPan;
                // The smoothed progress scales the full destination angle into the current partial
                // offset.
                panOffset = this.mCameraDestination * this.mBoard.mGame.GetSmoothTransition(panProgress);
                // When the pan finishes, or the ball starts spinning, the offset so far is folded
                // permanently into mBallRotate and the pan ends.
                if (this.mCameraPan == 0f || spinRadius != 0f)
                {
                    this.mCameraPan = 0f;
                    this.mBallRotate += panOffset;
                    panOffset = 0f;
                }
                this.mCameraRotate = this.mBallRotate + panOffset;
                // The camera's facing vector is the ball's facing vector turned about the surface
                // normal by the combined angle.
                this.mPlayerCameraRotation = Ball.RotateAroundVector(this.mPlayerRotation, this.mPlayerPosition, this.mCameraRotate);
                this.NaNCheck(20);
                this.mPlayerCameraRotation.Normalize();
                this.NaNCheck(21);
                return;
            }
            this.mCameraRotate = this.mBallRotate;
        }

        /// <summary>
        /// During a pan this returns the angle the camera is heading for, mBallRotate plus the full
        /// destination; otherwise it returns the current angle.
        /// </summary>
        public float GetCameraRotationDestination()
        {
            if (this.mCameraPan > 0f)
            {
                return this.mCameraDestination + this.mBallRotate;
            }
            return this.mCameraRotate;
        }


        /// <summary>
        /// A value of zero or below stops and drops both looping cues. A positive value creates any
        /// missing cue at the ball's world position and starts it, or otherwise only updates its
        /// Ball_Speed parameter.
        /// </summary>
        public void SetBallAudioAndRumbleSpeed(float value)
        {

            if (value <= 0f)
            {
                if (this.mBallRollCue != null)
                {
                    this.mBoard.mGame.mAudioManager.Stop(this.mBallRollCue, false);
                    this.mBallRollCue = null;
                }
                if (this.mBallHyperSpeedCue != null)
                {
                    this.mBoard.mGame.mAudioManager.Stop(this.mBallHyperSpeedCue, false);
                    this.mBallHyperSpeedCue = null;
                }
            }
            else
            {
                if (this.mBallRollCue == null)
                {
                    // World position is the unit surface position scaled by board scale and lifted
                    // by mFloorPosition, then offset by the board centre.
                    this.mBallRollCue = this.mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.BallRolling, this.mPlayerPosition * this.mBoard.mScale * (1f + this.mFloorPosition) + this.mBoard.mCenterPos, this.mPlayerPosition, this.mPlayerRotation, GetAudioDirection());
                    this.mBoard.mGame.mAudioManager.SetLocal(this.mBallRollCue, "Ball_Speed", value);
                    this.mBoard.mGame.mAudioManager.Play(this.mBallRollCue);
                }
                else
                {
                    this.mBoard.mGame.mAudioManager.SetLocal(this.mBallRollCue, "Ball_Speed", value);
                }
                if (this.mBallHyperSpeedCue == null)
                {
                    this.mBallHyperSpeedCue = this.mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.Ball_Hyper_Speed_Loop, this.mPlayerPosition * this.mBoard.mScale * (1f + this.mFloorPosition) + this.mBoard.mCenterPos, this.mPlayerPosition, this.mPlayerRotation, GetAudioDirection());
                    this.mBoard.mGame.mAudioManager.SetLocal(this.mBallHyperSpeedCue, "Ball_Speed", value);
                    this.mBoard.mGame.mAudioManager.Play(this.mBallHyperSpeedCue);
                }
                else
                {
                    this.mBoard.mGame.mAudioManager.SetLocal(this.mBallHyperSpeedCue, "Ball_Speed", value);
                }
            }
            // Rumble ramps linearly from 0 at speed 1200 to 1 at 2200, so 1700 gives 0.5. It is
            // clamped to 0..1 and is also reset to 0 when the sounds stop.
            this.mBallSpeedRumble = Math.Max(0f, Math.Min(1f, (value - 1200f) / 1000f));
        }

        public void StopBallSounds()
        {
            this.SetBallAudioAndRumbleSpeed(0f);
        }

        /// <summary>
        /// Impact loudness is |vel|*25 capped at 1000, so vel -8 gives 200 and vel 50 gives 1000.
        /// The returned instance is already playing.
        /// </summary>
        public AudioManager.SoundInstance PlaySoundImpact(AudioManager.SoundName name, float vel)
        {
            float intensity = Math.Abs(vel) * 25f;
            intensity = Math.Min(1000f, intensity);
            intensity = Math.Max(0f, intensity);
            AudioManager.SoundInstance soundInstance = this.mBoard.mGame.mAudioManager.SetupSound(name, this.mPlayerPosition, this.mPlayerRotation, this.mFloorPosition, 0f, this.mBoard);
            this.mBoard.mGame.mAudioManager.SetIntensity(soundInstance, intensity);
            this.mBoard.mGame.mAudioManager.Play(soundInstance);
            return soundInstance;
        }

        /// <summary>
        /// Same intensity mapping as PlaySoundImpact but requests SoundDirection.NoDirection.
        /// </summary>
        public AudioManager.SoundInstance PlaySoundImpactNoPan(AudioManager.SoundName name, float vel)
        {
            float intensity = Math.Abs(vel) * 25f;
            intensity = Math.Min(1000f, intensity);
            intensity = Math.Max(0f, intensity);
            AudioManager.SoundInstance soundInstance = this.mBoard.mGame.mAudioManager.SetupSound(name, mPlayerPosition, mPlayerRotation, mFloorPosition, 0f, this.mBoard, AudioManager.SoundDirection.NoDirection);
            this.mBoard.mGame.mAudioManager.SetIntensity(soundInstance, intensity);
            this.mBoard.mGame.mAudioManager.Play(soundInstance);
            return soundInstance;
        }

        /// <summary>
        /// Plays at the ball's position using the audio manager's default direction handling.
        /// </summary>
        public AudioManager.SoundInstance PlaySound(AudioManager.SoundName name)
        {
            AudioManager.SoundInstance soundInstance = this.mBoard.mGame.mAudioManager.SetupSound(name, this.mPlayerPosition, this.mPlayerRotation, this.mFloorPosition, 0f, this.mBoard);
            this.mBoard.mGame.mAudioManager.Play(soundInstance);
            return soundInstance;
        }
        public AudioManager.SoundInstance PlaySoundPanned(AudioManager.SoundName name)
        {
            // Uses the ball's current audio direction for panning.
            AudioManager.SoundInstance soundInstance = this.mBoard.mGame.mAudioManager.SetupSound(name, this.mPlayerPosition, this.mPlayerRotation, this.mFloorPosition, 0f, this.mBoard, GetAudioDirection());
            this.mBoard.mGame.mAudioManager.Play(soundInstance);
            return soundInstance;
        }

        public AudioManager.SoundInstance PlaySoundPanned(AudioManager.SoundName name, Vector3 pos)
        {
            // Normalises only this local copy, since Vector3 is a struct and the caller's vector
            // is unchanged. The sound is then set up with SoundDirection.None.
            pos.Normalize();
            AudioManager.SoundInstance soundInstance = this.mBoard.mGame.mAudioManager.SetupSound(name, pos, this.mPlayerRotation, this.mFloorPosition, 0f, this.mBoard, AudioManager.SoundDirection.None);
            this.mBoard.mGame.mAudioManager.Play(soundInstance);
            return soundInstance;
        }

        public AudioManager.SoundInstance PlaySound(AudioManager.SoundName name, Vector3 pos)
        {
            // Unlike the panned overload, pos is passed through without normalising.
            AudioManager.SoundInstance soundInstance = this.mBoard.mGame.mAudioManager.SetupSound(name, pos, this.mPlayerRotation, this.mFloorPosition, 0f, this.mBoard);
            this.mBoard.mGame.mAudioManager.Play(soundInstance);
            return soundInstance;
        }
    }
}
