using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the two players through host/ as its start program does, one action a line, and reads
// their screens from what `show` prints.
public class Session
{
    readonly StringWriter output = new StringWriter();
    public readonly Host Host;

    // The start program runs both games 0.5 s before it reads its first line.
    public Session(int? seed = null, float startup = 0.5f)
    {
        Host = new Host(output, seed);
        Host.Run(startup);
    }

    // Seed 1 makes A, the room's master, black.
    public static Session Game()
    {
        var session = new Session(1);
        session.Do("A press btn_join", "B press btn_join");
        return session;
    }

    // What the host printed for these lines.
    public string Do(params string[] lines)
    {
        output.GetStringBuilder().Clear();
        foreach (var line in lines)
            Host.Do(line);
        return output.ToString();
    }

    public string[] Show(string player) => Do(player + " show").Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

    // The text of a Text on the player's screen; null when it is not shown.
    public string Text(string player, string name) =>
        Show(player).FirstOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);

    // 'X', 'O' or '.' at a grid of the player's screen.
    public char Stone(string player, int face, int x, int y)
    {
        var screen = Show(player);
        return screen[System.Array.IndexOf(screen, "face " + face) + 6 - y][x];
    }
}
