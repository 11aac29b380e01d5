/*
 * Runs the game as a console program that takes typed commands. Main reads the save folder from
 * the arguments, prints the help text and calls Start, which resets Host and HostInput, registers
 * every scene and loads the main menu. It then passes each input line to Run. Run turns the line
 * into calls on HostInput and steps the loop with Host.Frame, or prints the current screen. The
 * loop ends at end of input, after "quit" sets Ended, or once Host.QuitRequested becomes true.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EldaVel.Example
{
    /// <summary>Plays Unity's part: loads the scenes, runs the player loop and feeds typed input to the devices.</summary>
    public static class Game
    {
        /// <summary>
        /// Printed at startup, for "help", and after any unknown command.
        /// </summary>
        public const string Help = "commands: press|release|tap CONTROL, stick CONTROL X Y, wait N (frames at 60 Hz), show, " +
            "connect gamepad, disconnect gamepad, quit. CONTROL is a path such as <Keyboard>/space or <Gamepad>/buttonSouth.";

        /// <summary>True once the typed "quit" has been run.</summary>
        public static bool Ended { get; private set; }

        /// <summary>
        /// Order matters: the save path is set and the scene names are registered before LoadScene
        /// asks for "MainMenu" by name, and the closing Frame lets the loaded scene run once before
        /// the first command.
        /// </summary>
        public static void Start(string saveDir)
        {
            Host.Reset();
            HostInput.Reset();
            Ended = false;
            Host.PersistentDataPath = saveDir;
            Scenes.RegisterAll();
            Host.LoadScene("MainMenu");
            Host.Frame();
        }

        /// <summary>Runs one typed command and returns what it prints.</summary>
        public static string Run(string line)
        {
            // A null separator array splits on any whitespace, and RemoveEmptyEntries collapses
            // runs of it, so "  tap   <Keyboard>/space " becomes ["tap", "<Keyboard>/space"].
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # print nothing and run no frame, so scripts can
            // carry comments.
            if (words.Length == 0 || words[0].StartsWith("#")) return "";
            // Only FormatException and ArgumentException become "error: …" text, for example a bad
            // number or the missing CONTROL thrown by Path; any other exception reaches Main.
            try
            {
                // Only the command word is lower-cased; control paths and the word "gamepad" are
                // compared exactly as typed.
                switch (words[0].ToLowerInvariant())
                {
                    case "press": HostInput.Press(Path(words)); Host.Frame(); return "";
                    case "release": HostInput.Release(Path(words)); Host.Frame(); return "";
                    // Two frames, so the control reads as held for one frame before it is
                    // released.
                    case "tap": HostInput.Press(Path(words)); Host.Frame(); HostInput.Release(Path(words)); Host.Frame(); return "";
                    case "stick":
                        // Too few arguments gives a usage line instead of an exception.
                        if (words.Length < 4) return "usage: stick CONTROL X Y";
                        HostInput.SetVector(words[1], new Vector2(Number(words[2]), Number(words[3]))); Host.Frame(); return "";
                    case "wait":
                        // With no count, one frame runs. The loop stops early once the game asks
                        // to quit, so "wait 600" does not keep stepping a game that has ended.
                        int frames = words.Length > 1 ? int.Parse(words[1], CultureInfo.InvariantCulture) : 1;
                        for (int i = 0; i < frames && !Host.QuitRequested; i++) Host.Frame();
                        return "";
                    case "show": return ScreenText.Show();
                    // The when guard sends "connect" followed by anything other than "gamepad" to
                    // the default case.
                    case "connect" when words.Length > 1 && words[1] == "gamepad": HostInput.ConnectGamepad(); Host.Frame(); return "";
                    case "disconnect" when words.Length > 1 && words[1] == "gamepad": HostInput.DisconnectGamepad(); Host.Frame(); return "";
                    // Only sets the flag; Main checks it after printing this command's output.
                    case "quit": Ended = true; return "";
                    case "help": return Help;
                    default: return "unknown command: " + line.Trim() + "\n" + Help;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException) { return "error: " + e.Message; }
        }

        /// <summary>
        /// Hides System.IO.Path inside this class, which is why Main spells out System.IO.Path.
        /// </summary>
        static string Path(string[] words) => words.Length > 1 ? words[1] : throw new ArgumentException("missing CONTROL");
        /// <summary>
        /// Invariant culture, so "0.5" parses the same on every system locale.
        /// </summary>
        static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        public static int Main(string[] args)
        {
            // The default is "save" under the current directory. With several --save options the
            // last one wins, and a --save with no value after it is ignored.
            string save = System.IO.Path.Combine(Environment.CurrentDirectory, "save");
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--save" && i + 1 < args.Length) save = System.IO.Path.GetFullPath(args[++i]);
            Console.WriteLine(Help);
            Start(save);
            Console.WriteLine(ScreenText.Show());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // When input is piped, each non-blank command is echoed with "> " so the
                // transcript shows commands next to their output.
                if (Console.IsInputRedirected && line.Trim() != "") Console.WriteLine("> " + line.Trim());
                string output = Run(line);
                if (output != "") Console.WriteLine(output);
                // Checked before Ended, so a quit that comes from the game prints QUIT.
                if (Host.QuitRequested) { Console.WriteLine("QUIT"); return 0; }
                if (Ended) return 0;
            }
            return 0;
        }
    }
}
