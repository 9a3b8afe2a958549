/*
 * Holds one settable flag, DisableButtons, which starts as false.
 */
using System.Diagnostics.CodeAnalysis;

namespace PointOfSale.Client.Services
{
    public class PosButtonService
    {
        public bool DisableButtons { get; set; } = false;
    }
}
