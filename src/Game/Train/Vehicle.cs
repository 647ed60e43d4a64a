/*
 * Defines the vehicle base type; SavedVehicle reduces a vehicle to its kind (passenger, cargo or
 * locomotive), and Load builds a fresh instance of that kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Train {

	public abstract class Vehicle {

		[Serializable]
		public class SavedVehicle {

			private readonly VehicleType type;

			/// <summary>
			/// Any subclass other than the three listed throws.
			/// </summary>
			public SavedVehicle(Vehicle vehicle) {
				if (vehicle is PassengerCar) {
					type = VehicleType.Passenger;
				} else if (vehicle is CargoCar) {
					type = VehicleType.Cargo;
				} else if (vehicle is Locomotive) {
					type = VehicleType.Locomotive;
				} else {
					throw new Exception("Cannot save type " + vehicle);
				}
			}

			public Vehicle Load() {
				switch (type) {
				case VehicleType.Cargo:
					return new CargoCar();
				case VehicleType.Passenger:
					return new PassengerCar();
				case VehicleType.Locomotive:
					return new Locomotive();
				default:
					throw new Exception("Cannoed load vehicel type " + type);
				}
			}

			private enum VehicleType {
				Passenger,
				Cargo,
				Locomotive
			}
		}

		public abstract bool HasControlPost { get; }

		/// <summary>
		/// Round-trips each vehicle through SavedVehicle, so the copy holds new objects of the same
		/// kinds in the same order and carries over nothing but the kind.
		/// </summary>
		public static List<Vehicle> DeepCopy(List<Vehicle> prototypeVehicles) {
			return prototypeVehicles.Select(vehicle => new SavedVehicle(vehicle).Load()).ToList();
		}
	}
}
