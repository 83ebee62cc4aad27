namespace WindowsGame1.PiecesDef
{
    /// <summary>
    /// Station that keeps one small roller ball (Roller Jr.) alive.
    /// </summary>
    class SmallRoller : LargeRoller
    {
        protected override float IdleTime { get { return 1.0f; } }
        protected override float StationSize { get { return 1.5f; } }
        protected override float BallSize { get { return 1.0f; } }
        protected override AudioManager.SoundName RollSound { get { return AudioManager.SoundName.EnemyRollerJr; } }
        protected override bool[] SpawnFlags { get { return mGameBoard.mSmallBallSpawn; } }
    }
}
