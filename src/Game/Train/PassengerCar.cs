/*
 * A vehicle whose HasControlPost is false.
 */
namespace Game.Train {

	public class PassengerCar : Vehicle {

		public override bool HasControlPost => false;
	}
}
