/*
 * Base class for train vehicles, which differ only in whether they have a control post. DeepCopy
 * builds new vehicles of the same concrete kinds by saving each one to a SavedVehicle and loading
 * it back. Only the kind survives the copy, so no per-instance data is carried over.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Train {
    public abstract class Vehicle {
        public abstract bool HasControlPost { get; }

        /// <summary>
        /// Returns new objects in the same order; an unsupported subclass makes it throw.
        /// </summary>
        public static List<Vehicle> DeepCopy(List<Vehicle> prototypeVehicles) {
            return prototypeVehicles.Select(vehicle => new SavedVehicle(vehicle).Load()).ToList();
        }

        [Serializable]
        public class SavedVehicle {
            enum VehicleType {
                Passenger,
                Cargo,
                Locomotive,
            }

            private readonly VehicleType type;

            /// <summary>
            /// Checks the three known subclasses in turn; any other Vehicle throws.
            /// </summary>
            public SavedVehicle(Vehicle vehicle) {
                if (vehicle is PassengerCar)
                    type = VehicleType.Passenger;
                else if (vehicle is CargoCar)
                    type = VehicleType.Cargo;
                else if (vehicle is Locomotive)
                    type = VehicleType.Locomotive;
                else
                    throw new Exception($"Cannot save type {vehicle}");
            }

            /// <summary>
            /// Builds a fresh instance of the recorded kind; a stored value outside the enum
            /// throws.
            /// </summary>
            public Vehicle Load() {
                switch (type) {
                    case VehicleType.Cargo:
                        return new CargoCar();
                    case VehicleType.Passenger:
                        return new PassengerCar();
                    case VehicleType.Locomotive:
                        return new Locomotive();
                    default:
                        throw new Exception($"Cannoed load vehicel type {type}");
                }
            }
        }
    }
}
