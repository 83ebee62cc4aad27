using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace WindowsGame1
{
    /// <summary>
    /// Front end: title, save slots, cut scenes and the world select, plus the world-select camera and ambiences.
    /// </summary>
    public class WorldSelect
    {
        public enum State
        {
            PressStart,
            StorageSelection,
            ProfileSlotSelect,
            ProfileSlotSelectWait,
            ProfileSelectScreenWait,
            CutScene,
            FinalBossDefeated,
        }

        public State mState;

        public State mReturnState;

        public CutScene mCutScene = new CutScene();

        public int mLevelNo;

        public int mNumPlayers = 1;

        public float mRotation;

        public StorageContainer mStorageContainer;

        private Vector3 mLookFrom;

        private Vector3 mLookAt;

        private Vector3 mUp = Vector3.Up;

        private Vector3 mCamTarget;

        private Vector3 mCamPosition;

        private Vector3 mCamUp;

        public void Setup(MainGame game, int levelNo, bool firstTime, bool levelCompleted)
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public void Update(float time, bool allowInput)
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public void Draw(Render render, ArtManager art)
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public void UpdateWorldCam()
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public Vector3 GetLookFromPosition()
        {
            return mLookFrom;
        }

        public Vector3 GetLookAtPosition()
        {
            return mLookAt;
        }

        public Vector3 GetUpPosition()
        {
            return mUp;
        }

        public void SetCameraParams(Vector3 target, Vector3 position, Vector3 up)
        {
            mCamTarget = target;
            mCamPosition = position;
            mCamUp = up;
        }

        public AudioManager.SoundInstance PlaySound(AudioManager.SoundName name)
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public void StartAmbiences(LevelTunables.EnvironmentType environment, LevelTunables.ProceduralWorldType specialWorld)
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public void StopMainAmbience()
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public void PlayParallelWorldAmbience()
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public void MoonAmbienceEnable()
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public void ExitFromMainWorld()
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public static uint FadeColor(uint color, float fade)
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }

        public static Vector3 Slerp(Vector3 from, Vector3 to, float t)
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }
    }
}
