// Stand-in for the application the NetLoader downloads and starts: it records the command line
// it was given in started.txt, in its working folder, and exits.
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        File.WriteAllText("started.txt", string.Join("\n", args));
    }
}
