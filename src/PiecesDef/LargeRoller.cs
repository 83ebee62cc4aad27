namespace WindowsGame1.PiecesDef
{
    /// <summary>
    /// Station that keeps one big roller ball alive.
    /// </summary>
    class LargeRoller : Pieces
    {
        public float mAudioSpeed;
    }
}
