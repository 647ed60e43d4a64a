/*
 * A vehicle whose HasControlPost is true.
 */
namespace Game.Train {

	public class Locomotive : Vehicle {

		public override bool HasControlPost => true;
	}
}
