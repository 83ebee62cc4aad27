/*
 * Helper types for custom pieces: per-piece data records, and a ten-sample history that turns
 * recent rotation change into a playing sound's "Turning Speed" parameter.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WindowsGame1 {
	public partial class Pieces {
			
			enum UpdateType {
				Rotation,
			}
		
		 	class UpdateDetails {
				public UpdateType mType;
				public float mSpeed;
				public Vector3 mOrigin;
				public Vector3 mOriginalPos;
				public float mGenericTimer;
				public float mRotation;
		 	}

			public class CustomPieceData {

				public bool[] mBool;
				public int[] mInt;
				public float[] mFloat;
				public Vector3[] mVector;
				public Ball mBall;
				AudioManager.SoundInstance[] mSoundInstances = null;
				GameBoard.AreaCollision mArea = null;
				public List<Pieces> mOtherList;
				public AudioRotationCalculations mAudioRotation;
				
			}

			public class AudioRotationCalculations {
				const int mNumHistory = 10;
				public Vector3[] mRotHistory;
				public float[] mTimeHistory;
			
				public AudioRotationCalculations() {
					mRotHistory = new Vector3[mNumHistory];
					mTimeHistory = new float[mNumHistory];
				}
				
				/// <summary>
				/// Each call drops the oldest sample and appends rot and time, then sets Turning
				/// Speed to twice the rotation change across the window over the summed times,
				/// capped at 100; e.g. a 0.5 change over ten 0.1 s samples gives 0.5 / 1.0 * 2 = 1.
				/// </summary>
				public void UpdateAudioRotations(MainGame game, ref AudioManager.SoundInstance inst, Vector3 rot, float time) {
					//Shift array cells around.
					for (int i = 0; i < mNumHistory - 1; i++) {
						mRotHistory[i] = mRotHistory[i + 1];
						mTimeHistory[i] = mTimeHistory[i + 1];
					}
					
					mRotHistory[mNumHistory - 1] = rot;
					mTimeHistory[mNumHistory - 1] = time;
					
					float timeSum = 0.0f;
					for (int i = 0; i < mNumHistory; i++) {
						timeSum += mTimeHistory[i];
					}
					
					// While every stored time is zero, this skip avoids dividing by zero and
					// leaves the parameter as it was.
					if (timeSum > 0.0f) {
						float speed = ((mRotHistory[mNumHistory - 1] - mRotHistory[0]).Length() / timeSum) * 2.0f;
						game.mAudioManager.SetLocal(inst, "Turning Speed", Math.Min(speed, 100.0f) );
					}
				}
			}
		
	}
}
