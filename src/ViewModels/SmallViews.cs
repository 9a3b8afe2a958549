using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace PointOfSale.Shared.ViewModels
{
    /// <summary>The credentials a user types in.</summary>
    public class userAuth
    {
        /// <summary>The user's id, typed as text.</summary>
        [Required]
        public string? Id { get; set; }
        public string? Username { get; set; }
        [Required]
        public string? Password { get; set; }
        public string? DeviceInfo { get; set; }
        public bool ByPassSessionValidation { get; set; }
    }

    /// <summary>A supervisor's credentials checked against a permission (Claim). Id is the user name.</summary>
    public class CheckPermView
    {
        public string? Id { get; set; }
        public string? Password { get; set; }
        public string? Claim { get; set; }
    }

    /// <summary>A password change request.</summary>
    public class ChangePasswordView
    {
        public string? OldPassword { get; set; }
        public string? NewPassword { get; set; }
        public string? ConfirmPassword { get; set; }
    }

    /// <summary>A country for the phone-number picker.</summary>
    public class Countries
    {
        public string? TwoLetterCode { get; set; }
        public string? Name { get; set; }
        public string? CountryImage { get; set; }
    }

    /// <summary>A payment type (cash, card, credit note, ...).</summary>
    public class PaymentType
    {
        public byte Id { get; set; }
        public string? PaymentTypeName { get; set; }
    }

    /// <summary>A keyboard shortcut of the selling pages.</summary>
    public class PosShortcutsView
    {
        public int Id { get; set; }
        public string? CommandName { get; set; }
        public string? KeyboardKey { get; set; }
        public string? Action { get; set; }
        public bool AltPressed { get; set; }
        public bool CtrlPressed { get; set; }
        public bool ShiftPressed { get; set; }
    }

    /// <summary>The receipt design.</summary>
    public class PosInvoiceDesignerView
    {
        public int Id { get; set; }
    }

    /// <summary>The loyalty programme settings.</summary>
    public class LoyaltyPgrmSettingsView
    {
        public int Id { get; set; }
    }

    /// <summary>A request to replace or return an invoice, by barcode.</summary>
    public class ReplacementReqView
    {
        public int Id { get; set; }
        public string? Barcode { get; set; }
    }

    /// <summary>A machine (terminal) of the company.</summary>
    public class MachineView
    {
        public int Id { get; set; }
        public string? MachineName { get; set; }
    }

    /// <summary>A user who may work on the terminal.</summary>
    public class PosUser
    {
        public int UserId { get; set; }
        public string? UserName { get; set; }
        public string? Email { get; set; }
    }

    /// <summary>A shift of a POS profile.</summary>
    public class Shift
    {
        public int Id { get; set; }
        public DateTime StartingDate { get; set; }
        public short PosProfileId { get; set; }
        public bool IsClosed { get; set; }
        public bool CreatedOffline { get; set; }
    }

    /// <summary>A request to start a user's shift with an opening balance.</summary>
    public class NewUserShiftView
    {
        /// <summary>The user's id, typed as text.</summary>
        public string? Id { get; set; }
        public string? Password { get; set; }
        public string? DeviceInfo { get; set; }
        public double OpeningBalance { get; set; }
    }

    /// <summary>The answer to a request to rename the terminal.</summary>
    public class PosNameChangeResponseDto
    {
        public bool IsSuccessfull { get; set; }
        public bool HasPermission { get; set; }
        public bool IsSessionActive { get; set; }
        public string? Message { get; set; }
    }
}
