namespace PointOfSale.Client.Enums;

/// <summary>
/// Statuses of a user's shift (ShiftUser.StatusId): pending until the user logs in, started while
/// working, 3 when ended and 4 when ended with a reconciliation still to do.
/// </summary>
public enum ShiftUserStatusesEnum : byte
{
    enPending = 1,
    enStarted = 2,
}

/// <summary>
/// The same ShiftUser statuses as the cashier-shift helpers name them.
/// </summary>
public enum StatusEnum : byte
{
    Open = 2,
    ReconsilationRequiredBalanced = 3,
    ReconsilationRequiredUnbalanced = 4,
}
