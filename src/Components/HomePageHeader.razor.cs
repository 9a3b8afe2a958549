using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Currency;
using Microsoft.AspNetCore.Components;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;
namespace PointOfSale.Client.Components;

public partial class HomePageHeader : ComponentBase
{

    [Inject] public ISessionStorageService _SessionStorageService { get; set; } = null!;
    [Inject] public ConnectivityHelper _ConnectivityHelper { get; set; } = null!;
    [Inject] public DictionaryService DictionaryService { get; set; } = null!;
    [Inject] public PosUserShiftService _PosUserShiftService { get; set; } = null!;

    [Inject] public ILocalStorageService localStorage { get; set; } = null!;


    [Parameter] public CompanyView CompanyInfo { get; set; } = new();
    [Parameter] public ShiftView ShiftInfo { get; set; } = new();


    private CurrencyHelper currency { get; set; } = new(Localization.English, string.Empty);
    private decimal shiftValue { get; set; }

    public bool IsConnected { get; set; } = true;

    private string machine { get; set; } = string.Empty;

    protected override async Task OnInitializedAsync()
    {
        _ConnectivityHelper.OnConnectivityChanged += Refresh;

        if (DictionaryService.IsEnglish)
        {
            currency = new(Localization.English, CompanyInfo.Currency.BaseCurrency);
        }
        else
        {
            currency = new(Localization.Arabic, CompanyInfo.Currency.BaseCurrency);
        }

        await base.OnInitializedAsync();


        if (await localStorage.ContainKeyAsync("Machine"))
        {
            machine = await localStorage.GetItemAsync<string>("Machine");

            // An empty stored name shows a placeholder. When the key is missing, machine stays
            // empty.
            if (machine == string.Empty)
            {
                machine = "Failed To Calculate";
            }
        }

    }

    /// <summary>
    /// async void event handler. Refreshes the online indicator whenever the connectivity state
    /// changes.
    /// </summary>
    private async void Refresh()
    {
        IsConnected = await _ConnectivityHelper.IsOnline();
        StateHasChanged();
    }

    public async Task RefreshComponent()
    {
        // Runs initialization again and adds Refresh to OnConnectivityChanged one more time on
        // each call.
        await OnInitializedAsync();
        StateHasChanged();
    }





}
