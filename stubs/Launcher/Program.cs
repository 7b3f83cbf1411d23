// The start, standing in for Android's launcher: starts the app's MainLauncher activity through the
// platform stand-in's Driver, prints the screen as text and reads a person's commands.
using System;
using System.Reflection;
using System.Threading;
using Android.App;

static class Program
{
    const string Help = "commands: tap ID | type ID TEXT | pick ID N | menu ID | back | remote SERIAL [low] | quit" +
        " | an empty line shows the screen again";

    static void Main()
    {
        Driver.ToastShown += text => Console.WriteLine("(toast) " + text);
        Driver.Start(Assembly.Load("BTLoader"));
        Console.WriteLine(Help);
        while (true)
        {
            Thread.Sleep(800); // the app's Bluetooth timers and the loader's packets take a moment
            if (Driver.Run(() => Driver.Current) == null)
            {
                Console.WriteLine("The app has ended.");
                return;
            }
            Console.Write(Driver.Screen() + "> ");
            string line = Console.ReadLine();
            if (line == null || line.Trim() == "quit")
                return;
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.Length > 0 ? words[0] : "")
                {
                    case "":
                        break;
                    case "tap":
                        Driver.Tap(Driver.IdOf(words[1]));
                        break;
                    case "type":
                        Driver.Type(Driver.IdOf(words[1]), words.Length > 2 ? words[2] : "");
                        break;
                    case "pick":
                        Driver.Pick(Driver.IdOf(words[1]), int.Parse(words[2]));
                        break;
                    case "menu":
                        Driver.Menu(Driver.IdOf(words[1]));
                        break;
                    case "back":
                        Driver.Back();
                        break;
                    case "remote":
                        Driver.HoldRemote(long.Parse(words[1]), words.Length > 2 && words[2] == "low");
                        break;
                    default:
                        Console.WriteLine(Help);
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                Console.WriteLine("! " + e.Message);
            }
        }
    }
}
