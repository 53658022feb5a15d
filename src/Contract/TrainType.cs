/*
 * Four named train kinds, numbered 0 to 3 in declared order.
 */
namespace Game.Contract
{
    public enum TrainType
    {
        FREIGHT,
        IC,
        REG,
        COMMUTER
    }
}
