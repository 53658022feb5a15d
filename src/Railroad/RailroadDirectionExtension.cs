/*
 * Adds Opposite to RailroadDirection, swapping East and West.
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
                default:
                    // Reached by any value other than East or West, such as an undefined cast
                    // integer.
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }
    }
}
