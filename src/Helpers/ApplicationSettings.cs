/*
 * Holds three string settings for the client, each starting as an empty string rather than null
 * until it is assigned.
 */
namespace PointOfSale.Client.Helpers
{
    public class ApplicationSettings
    {
        public string BaseAddress { get; set; }
        public string UIFramework { get; set; }
        public string LocalBaseAddress { get; set; }

        public ApplicationSettings()
        {
            BaseAddress = string.Empty;
            UIFramework = string.Empty;
            LocalBaseAddress = string.Empty;
        }
    }
}
