using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>A user's POS profile with what is needed to enter the opening balance.</summary>
    public class UserProfileOpeningBalanceDto
    {
        public short ProfileId { get; set; }
        public int LocationId { get; set; }
        public string? LocationName { get; set; }
        public double DefaultOpeningBalance { get; set; }
        public bool OpeningBalanceByDenomaination { get; set; }
        public List<PosOpeningBalanceByDenominationDto> PosOpeningBalanceByDenomination { get; set; } = new();
        public byte? CurrencyId { get; set; }
        public short? CompanyId { get; set; }
        public Currency? PosCurrency { get; set; }
    }

    /// <summary>A denomination count that makes up a profile's default opening balance.</summary>
    public class PosOpeningBalanceByDenominationDto
    {
        public int Id { get; set; }
        public short PosProfileId { get; set; }
        public int PosCurrencyDenominationsId { get; set; }
        public decimal DenominationValue { get; set; }
        public int Count { get; set; }
    }
}
