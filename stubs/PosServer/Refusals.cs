// Stand-in for the back-office server, written for this project.
// Refusals thrown by the endpoints and turned into non-success answers by PosServerHost.
namespace PosServer;

/// <summary>A refused request: answered with <see cref="Status"/> and the message as plain text.</summary>
public class Refusal : Exception
{
    public int Status { get; }
    public Refusal(string message, int status = StatusCodes.Status400BadRequest) : base(message) => Status = status;
}

/// <summary>
/// A refused login: answered 400 with the JsonException shape the client deserializes,
/// {IsSuccessfull, IsSessionActive, CanOpenNewSession, Message}.
/// </summary>
public class LoginRefusal : Exception
{
    public bool IsSessionActive { get; }
    public bool CanOpenNewSession { get; }
    public LoginRefusal(string message, bool isSessionActive = false, bool canOpenNewSession = false) : base(message)
    {
        IsSessionActive = isSessionActive;
        CanOpenNewSession = canOpenNewSession;
    }

    public object Body => new Dictionary<string, object>
    {
        ["IsSuccessfull"] = false,
        ["IsSessionActive"] = IsSessionActive,
        ["CanOpenNewSession"] = CanOpenNewSession,
        ["Message"] = Message,
    };
}
