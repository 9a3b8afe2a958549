// Stand-in for the third-party package Neodynamic.Blazor (JSPrintManager), written for this project.
namespace Neodynamic.Blazor
{
    /// <summary>
    /// State of the connection to the print manager.
    /// </summary>
    public enum JSPMWSStatus
    {
        Open,
        Closed,
        Blocked
    }
}
