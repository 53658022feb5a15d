namespace Game.Train
{
    /// <summary>
    /// Why a train brakes; any reason present brings it to a halt.
    /// </summary>
    public enum StopReason
    {
        Station,
        Semaphore,
        AutoBlock,
        Train,
        Shunting
    }
}
