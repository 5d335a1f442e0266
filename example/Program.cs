/*
 * Starts the example host: loads the plugin, then reads one command a line from standard input.
 */
namespace Example
{
    using System;

    public static class Program
    {
        public static void Main()
        {
            var host = new ExampleHost();
            Console.WriteLine("DefaultWinPlugin loaded; type 'actions' to list them.");
            String line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                host.Execute(line);
            }

            host.Unload();
        }
    }
}
