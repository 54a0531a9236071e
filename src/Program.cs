using DRARAVAN;
using DRARAVAN.Reflection;

namespace DRARAVAN.AvatarSuperstar
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            CommonAssembly.Initalize();
            // The string passed here is handed to the game framework at start-up.
            DRARAVANGame.Run<AvatarSuperstarGame>("www.example-studio.example");
        }
    }
}
