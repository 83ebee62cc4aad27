namespace WindowsGame1.PiecesDef
{
    /// <summary>
    /// Station that keeps one small roller ball alive.
    /// </summary>
    class SmallRoller : Pieces
    {
        public float mAudioSpeed;
    }
}
