namespace Game.Contract
{
    /// <summary>
    /// Where a contract's train starts and ends; the order matches ContractGenerator's roulette.
    /// </summary>
    public enum TrainRouting
    {
        BORDER2BORDER,
        BORDER2STATION,
        STATION2BORDER,
        STATION2STATION
    }
}
