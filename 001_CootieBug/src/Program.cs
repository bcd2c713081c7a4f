/*
 * Entry point: creates the game, runs its loop until it exits, then disposes it.
 */
namespace CootieBug {
    static class Program
    {
        static void Main(string[] args)
        {
            using (var game = new Game1())
            {
                game.Run();
            }
        }
    }
}
