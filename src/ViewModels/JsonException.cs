using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Client.Shared.ViewModels
{
    /// <summary>
    /// A refusal from the login/session rules, carrying what the login page needs to choose its
    /// dialog. The message is both the exception's Message and ExceptionMessage.
    /// </summary>
    public class JsonException : Exception
    {
        public JsonException(bool isSuccessfull, bool isSessionActive, string msg, bool canOpenNewSession = false)
            : base(msg)
        {
            IsSuccessfull = isSuccessfull;
            IsSessionActive = isSessionActive;
            CanOpenNewSession = canOpenNewSession;
            ExceptionMessage = msg;
        }

        public bool IsSuccessfull { get; set; }
        public bool IsSessionActive { get; set; }
        public bool CanOpenNewSession { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
