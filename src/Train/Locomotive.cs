/*
 * The only vehicle with a control post; without one, a train cannot move.
 */
namespace Game.Train {
    public class Locomotive : Vehicle {
        public override bool HasControlPost { get { return true; } }
    }
}
