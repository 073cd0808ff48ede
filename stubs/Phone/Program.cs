// Stand-in of the phone: launches the timer app (at the URI given, else at its start page), then reads one
// command a line and shows the screen after each.
using System;
using StandIn;

Phone.Launch(typeof(Stop_the_Music_.App), args.Length > 0 ? new Uri(args[0], UriKind.Relative) : null);
for (string line = ""; line != null; line = Console.ReadLine())
{
    string[] words = (line.Trim() + " ").Split(' ', 2);
    try
    {
        switch (words[0])
        {
            case "press": Phone.Press(words[1].Trim()); break;
            case "tap": Phone.Tap(words[1].Trim()); break;
            case "pick": Phone.Pick(TimeSpan.Parse(words[1])); break;
            case "back": Phone.Back(); break;
            case "tile": Phone.OpenTile(int.Parse(words[1])); break;
            case "play": Phone.PlayMusic(); break;
            case "": break;
            default: Console.WriteLine("unknown command; see the README"); break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine(e.Message);
    }
    Console.Write(Phone.Screen());
}
