/*
 * Checks phone number validation for Egypt, accepting a full-length number and refusing one that
 * is too short.
 */
using PointOfSale.Client.Services;

namespace PointOfSale.Client.Tests.Services;

public class CountryServiceTests : OfflineTerminal
{
    [Fact]
    public void IsValidPhoneNumberAcceptsTheCountrysLengthAndRefusesAShortNumber()
    {
        var countries = Get<CountryService>();

        Assert.True(countries.IsValidPhoneNumber("+20 100-123-4567", "EG"));
        Assert.False(countries.IsValidPhoneNumber("+20 100-123", "EG"));
    }
}
