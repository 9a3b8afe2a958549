/*
 * Carries one login session of a user within a shift, linked by ShiftId, UserId and ShiftUserId.
 * StartDate and EndDate are nullable, so either may be unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>A user's login session within a shift.</summary>
    public class UserSessionView
    {
        public int Id { get; set; }
        public int ShiftId { get; set; }
        public int UserId { get; set; }
        public int ShiftUserId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string? ConnectionString { get; set; }
        public bool StartedOffline { get; set; }
    }
}
