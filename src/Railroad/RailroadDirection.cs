namespace Game.Railroad
{
    /// <summary>
    /// The two directions of travel on the board; East runs toward growing columns.
    /// </summary>
    public enum RailroadDirection
    {
        East,
        West
    }
}
