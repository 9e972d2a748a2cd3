/*
 * Entry point that runs the launcher window on an STA thread.
 */
namespace ZenviRex
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new LauncherForm());
        }
    }
}
