using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.ViewModels
{
    /// <summary>What every shift-user record has: its status and machine.</summary>
    public class ShiftUserBaseView
    {
        public byte StatusId { get; set; }
        public string? MachineName { get; set; }
    }

    /// <summary>A user's part of a shift, on one machine, with its opening balance.</summary>
    public class ShiftUserView : ShiftUserBaseView
    {
        public int Id { get; set; }
        public int ShiftId { get; set; }
        public int UserId { get; set; }
        public int MachineId { get; set; }
        public string? LocationName { get; set; }
        public decimal OpeningBalance { get; set; }
        public bool StartedOffline { get; set; }
        public string? StartingDate { get; set; }
        public string? EndingDate { get; set; }
        public string? OfflineLoginToken { get; set; }
    }

    /// <summary>A shift as the server reports it.</summary>
    public class ShiftView
    {
        public int Id { get; set; }
        public bool IsClosed { get; set; }
    }
}
