/*
 * Extension method giving the opposite RailroadDirection: East maps to West and West maps to East.
 */
using System;

namespace Game.Railroad
{

    internal static class RailroadDirectionExtension
    {
        public static RailroadDirection Opposite(this RailroadDirection direction)
        {
            switch (direction)
            {
                case RailroadDirection.East:
                    return RailroadDirection.West;
                
                case RailroadDirection.West:
                    return RailroadDirection.East;

                // Any other value throws, naming the direction parameter.
                default:
                    throw new ArgumentOutOfRangeException("direction", direction, null);
            }
        }
    } ;

}
