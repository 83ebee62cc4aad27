/*
 * Creates the game, runs its loop, and disposes it when Run returns.
 */
namespace WindowsGame1
{
	static class Program
	{
		static void Main(string[] args)
		{
			using (MainGame game = new MainGame())
			{
				game.Run();
			}
		}
	}
}
