/*
 * Reads the machine name saved under "Machine" in local storage so the header can show it, and
 * rerenders on request. A stored empty string becomes a fixed fallback text; a missing key leaves
 * the previous value in place.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
namespace PointOfSale.Client.Components;

public partial class HomePageHeader : ComponentBase
{

    [Inject] public ILocalStorageService localStorage { get; set; } = null!;

    private string machine { get; set; } = string.Empty;

    private async Task LoadMachineAsync()
    {
        if (await localStorage.ContainKeyAsync("Machine"))
        {
            machine = await localStorage.GetItemAsync<string>("Machine");

            if (machine == string.Empty)
            {
                machine = "Failed To Calculate";
            }
        }

    }

    public async Task RefreshComponent()
    {
        await LoadMachineAsync();
        StateHasChanged();
    }





}
