/*
 * A vehicle whose HasControlPost is false.
 */
namespace Game.Train {

	public class CargoCar : Vehicle {

		public override bool HasControlPost => false;
	}
}
