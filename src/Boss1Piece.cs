using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    /// <summary>
    /// Enemy_Boss1 and MiniBoss1 pieces; each keeps its own state record.
    /// </summary>
    public class Boss1Piece : Pieces
    {
        public enum Boss1State
        {
            IceAttackWait,
            IceAttack,
        }

        public enum MiniBoss1State
        {
            Idle,
            StompStuck,
        }

        public struct EnemyBoss1Info
        {
            public Boss1State mState;
            public bool mHitByFire;
            public float mIceBossEngineSpeed;
        }

        public struct EnemyMiniBoss1Info
        {
            public MiniBoss1State mState;
            public bool mHitByFire;
            public Vector3 mOrigin;
        }

        public EnemyBoss1Info mEnemyBoss1Info;
        public EnemyMiniBoss1Info mEnemyMiniBoss1Info;
    }
}
