// Stand-in for the game client that the launcher starts: it shows that it was started.
namespace CyrotixClient
{
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("CyrotixClient started");
            // Started by a path with backslashes, which Mono's BaseDirectory doesn't split.
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
            File.WriteAllText(Path.Combine(folder, "started.txt"), "CyrotixClient started\n");
        }
    }
}
