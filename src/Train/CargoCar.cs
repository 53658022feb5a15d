/*
 * A car without a control post, so it cannot lead at full speed.
 */
namespace Game.Train {
    public class CargoCar : Vehicle {
        public override bool HasControlPost { get { return false; } }
    }
}
