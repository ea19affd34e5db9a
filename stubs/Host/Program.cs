// Stand-in for the phone: starts the app (with an invitation file named on the command line) and
// is its screen and keyboard, one line of input at a time.
using System;
using System.Linq;

namespace bLockManager.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var main = new MainThread();
            var app = Platform.Start(main, args.FirstOrDefault());
            Screen screen = null;
            main.Invoke(() => screen = new Screen(app));

            string reply = null;
            while (true)
            {
                main.WaitIdle(500, 10000, () => false);
                string shown = null;
                main.Invoke(() => shown = screen.Render());
                Console.Write(shown);
                if (reply != null)
                    Console.WriteLine(reply);
                Console.WriteLine(">");
                var line = Console.ReadLine();
                if (line == null || line.Trim() == "quit")
                    break;
                main.Invoke(() => reply = screen.Handle(line));
            }
        }
    }
}
