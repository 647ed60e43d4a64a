/*
 * Static lookup tables that map each train type to its display name, short prefix, car counts,
 * maximum speed, duration factor and direction mode. Values not listed return null for names and
 * prefixes, 0 for counts and speed, 1 for the duration factor and false for Bidirectional.
 */
namespace Game.Contract
{
    public static class TrainTypeConfig
    {
        public static string Name(TrainType type)
        {
            switch (type)
            {
                case TrainType.FREIGHT: return "Freight";
                case TrainType.IC: return "InterCity";
                case TrainType.REG: return "Regional";
                case TrainType.COMMUTER: return "Commuter";
            }

            return null;
        }

        public static string Prefix(TrainType type)
        {
            switch (type)
            {
                case TrainType.FREIGHT: return "Fr";
                case TrainType.IC: return "IC";
                case TrainType.REG: return "Reg";
                case TrainType.COMMUTER: return "Com";
            }

            return null;
        }

        public static int CargoCars(TrainType type)
        {
            switch (type)
            {
                // Only freight trains carry cargo cars, and they have no passenger cars. Passenger
                // types are the other way round.
                case TrainType.FREIGHT: return 4;
                case TrainType.IC: return 0;
                case TrainType.REG: return 0;
                case TrainType.COMMUTER: return 0;
            }

            return 0;
        }

        public static int PassengerCars(TrainType type)
        {
            switch (type)
            {
                case TrainType.FREIGHT: return 0;
                // An IC train has 5 passenger cars and no cargo cars.
                case TrainType.IC: return 5;
                case TrainType.REG: return 4;
                case TrainType.COMMUTER: return 3;
            }

            return 0;
        }

        public static int MaxSpeed(TrainType type)
        {
            switch (type)
            {
                // Contract.MaxSpeed reads these values, so a freight contract is capped at 80.
                case TrainType.FREIGHT: return 80;
                case TrainType.IC: return 200;
                case TrainType.REG: return 160;
                case TrainType.COMMUTER: return 120;
            }

            return 0;
        }

        public static double DurationFactor(TrainType type)
        {
            switch (type)
            {
                // Only IC differs from the neutral factor of 1.
                case TrainType.IC: return 1.63;
            }

            return 1;
        }

        public static bool Bidirectional(TrainType type)
        {
            switch (type)
            {
                // Only commuter trains are bidirectional. Every other type returns false.
                case TrainType.COMMUTER: return true;
            }

            return false;
        }
    }
}
