// Stand-in for the back-office server, written for this project.
namespace PosServer;

public static class Program
{
    public static void Main(string[] args) => PosServerHost.Create(args).Run();
}
