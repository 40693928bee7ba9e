using System;

namespace CraftStudioRuntime
{
#if WINDOWS || LINUX
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
				public static bool Fullscreen;
				public static string Path = ".";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
						Mono.Options.OptionSet options = new Mono.Options.OptionSet() {
								{ "fullscreen",
									 v => Fullscreen = v != null },
								{ "path=",
									 v => Path = v },
						};
						options.Parse(args);

            using (var game = new CraftStudioRuntime(Path, Fullscreen))
                game.Run();
        }
    }
#endif
}
