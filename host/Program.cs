// The start: builds the scene, runs its frames and reads typed commands, one a line.
using System;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            var commands = new Commands(new Scene());
            commands.Run("wait 0");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Run(line);
            }
        }
    }
}
