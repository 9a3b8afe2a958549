/*
 * Renders an offline notice at /Offline for signed-in users, showing a wifi-off icon and two
 * translated messages, and leaves as soon as ConnectivityHelper reports a connection. On
 * initialization the page subscribes Refresh to OnConnect and also calls it once, so a user who
 * arrives while already connected goes straight to the root page. Refresh navigates to "/"
 * whenever _isConnected is true. Dispose removes the subscription so the helper stops calling into
 * the page after it is gone. If subscribing or the first check throws, the session "token" item is
 * removed and the user is sent to /Login.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.SignalR.Client;
using PointOfSale.Client.Helpers;

namespace PointOfSale.Client.Pages
{
    /// <summary>
    /// Only authorized users reach this route, and the page renders inside Shared.EmptyLayout
    /// rather than the default layout.
    /// </summary>
    [Authorize]
    [Route("/Offline")]
    [Layout(typeof(Shared.EmptyLayout))]
    public class OfflinePage : ComponentBase, IDisposable
    {
        /// <summary>
        /// The inline SVG is added as raw markup; its cross-shaped polygon pulses in opacity
        /// between 0.5 and 1 on a two-second loop.
        /// </summary>
        private const string WifiOffIcon =
            "<svg version='1.1' xmlns='http://www.w3.org/2000/svg' id='wifi-off' x='0px' y='0px' width='128' height='128' viewBox='0 0 128 128'>" +
            "<circle id='circle2' r='13.310177' cy='101.33982' cx='64.17115' fill='#FFFFFF' fill-opacity='0.2'></circle>\n        " +
            "<path d='M 64.171875 50.351562 C 56.761498 50.351562 49.579062 51.832508 42.824219 54.753906 C 36.311638 57.575549 30.496361 61.60802 25.537109 66.738281 L 41.925781 82.585938 C 47.81133 76.500878 55.691463 73.152344 64.15625 73.152344 C 68.9834 73.152344 73.642316 74.261855 77.849609 76.34375 L 77.708984 76.195312 L 91.5 62.570312 L 98.832031 69.396484 L 102.14844 66.083984 C 97.217405 61.153091 91.474747 57.277371 85.076172 54.583984 C 78.449586 51.776592 71.4111 50.351563 64.171875 50.351562 z ' id='path834' fill='#FFFFFF' fill-opacity='0.2'></path>\n        " +
            "<path id='path6' d='m 64.171153,13.32735 c -12.241515,0 -24.126619,2.39398 -35.327688,7.139613 C 18.041417,25.041446 8.3366735,31.582528 0,39.904951 L 16.117569,56.02252 c 6.241817,-6.241818 13.509686,-11.144067 21.589847,-14.56424 8.365175,-3.53418 17.257626,-5.329771 26.435093,-5.329771 18.027166,0 34.999778,6.982855 47.811181,19.665999 L 128,39.591435 C 119.72033,31.368767 110.04409,24.898938 99.29933,20.381459 88.169087,15.707221 76.340986,13.32735 64.171153,13.32735 Z' fill='#FFFFFF' fill-opacity='0.2'></path>\n        " +
            "<polygon transform='matrix(0.14833718,0,0,0.14833718,-0.04594785,8.48508)' points='639.2,559.099 549.7,648.599 616.8,715.7 706.3,626.2 795.8,715.7 862.899,648.599 773.399,559.099 862.899,469.599 795.8,402.5 706.3,492 616.8,402.5 549.7,469.599 ' id='polygon8' fill='#FFFFFF' fill-opacity='0.5'>" +
            "<animate attributeName='opacity' dur='2s' values='0.5;1;0.5' repeatCount='indefinite' begin='0.1'></animate></polygon></svg>\n\n    ";

        [Inject] public ConnectivityHelper _ConnectivityHelper { get; set; }

        [Inject] public NavigationManager navigationManager { get; set; }

        [Inject] public Blazored.SessionStorage.ISessionStorageService SessionStorageService { get; set; }

        [Inject] public Services.DictionaryService DictionaryService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals so the renderer can diff elements between
            // renders; the two final CloseElement calls close the inner div and then the outer
            // div.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "loading-container");
            builder.AddMarkupContent(2, WifiOffIcon);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-column gap-2 loading");

            builder.OpenElement(5, "h2");
            // When the chosen dictionary has no entry for this text, or is null, the English text
            // passed as the key is shown as it is.
            builder.AddContent(6, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Your Internet Connection is Currently Unavailable!"));
            builder.CloseElement();

            builder.OpenElement(7, "h2");
            builder.AddContent(8, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Please Ensure That Your Internet Connection is Active and Functioning Properly"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // This subscription has to be added before the first Refresh call, so a change
                // that arrives afterwards still triggers navigation.
                _ConnectivityHelper.OnConnect += Refresh;
                
                Refresh();
            }
            catch (Exception)
            {
                

                // On failure the session token is dropped before redirecting, so the login page
                // starts without the old token.
                await SessionStorageService.RemoveItemAsync("token");


                navigationManager.NavigateTo("/Login");
            }
        }

        public async void Refresh()
        {
            // OnConnect also fires when the connection is lost; in that case this does nothing and
            // the page stays shown.
            if (_ConnectivityHelper._isConnected)
            {
                navigationManager.NavigateTo("/");
            }
        }
        public void Dispose()
        {
            // Without this line the helper would keep a reference to the page and would keep
            // calling Refresh after the page is disposed.
            _ConnectivityHelper.OnConnect -= Refresh;
        }
    }
}
