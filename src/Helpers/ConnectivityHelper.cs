/*
 * Tracks whether the client is online by polling a JavaScript function, getOnlineStatus, every
 * five seconds and raising OnConnect whenever the result changes. LoginPageTracking chooses which
 * loop runs: StartMonitoringConnectionState runs while it is false and also requires the SignalR
 * helper to be connected, while StartMonitoringInternetState runs while it is true and checks only
 * the browser status. _isConnected holds the last result and starts as true, so the first change
 * either loop reports is a loss. IsOnline is a separate one-shot check that also reports offline
 * while local sync records are pending.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using SqliteWasmHelper;
using PointOfSale.Client.Data;

namespace PointOfSale.Client.Helpers
{
    public class ConnectivityHelper
    {
        private readonly IJSRuntime _jsRuntime;

        public bool _isConnected { get; set; }
        public bool LoginPageTracking { get; set; }


        private readonly SignalrConnectionHelper _signalrConnectionHelper;

        private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;

        public ConnectivityHelper(IJSRuntime jsRuntime, SignalrConnectionHelper signalrConnectionHelper, ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory)
        {
            _jsRuntime = jsRuntime;
            _signalrConnectionHelper = signalrConnectionHelper;
            _dbContextFactory = dbContextFactory;
            _isConnected = true;
        }

        public Action? OnConnect { get; set; }
        public async Task StartMonitoringConnectionState()
        {

            // The loop is re-evaluated only after each five-second delay, so setting
            // LoginPageTracking to true stops it within about one cycle.
            while (!LoginPageTracking)
            {
                var connection = (await CheckInternetConnection());

                // The client counts as connected only when both the browser and the SignalR
                // connection are up; either one failing gives false.
                connection = _signalrConnectionHelper.IsConnected() && connection;

                // Only transitions notify subscribers; for example, the readings true, true,
                // false, false call HandleConnection once.
                if (connection != _isConnected)
                {
                    _isConnected = connection;
                    HandleConnection();
                }

                await Task.Delay(TimeSpan.FromSeconds(5));
            }
        }
        public async Task StartMonitoringInternetState()
        {

            while (LoginPageTracking)
            {
                var connection = (await CheckInternetConnection());

                if (connection != _isConnected)
                {
                    _isConnected = connection;
                    HandleConnection();
                }

                await Task.Delay(TimeSpan.FromSeconds(5));
            }
        }
        private async Task<bool> CheckInternetConnection()
        {
            
           
            // This depends on a JavaScript function named getOnlineStatus being registered on the
            // page.
            return await _jsRuntime.InvokeAsync<bool>("getOnlineStatus");


        }

        public async Task<bool> IsOnline()
        {
            var IsOnline = await _jsRuntime.InvokeAsync<bool>("getOnlineStatus");

            var IsServerAvailable = _signalrConnectionHelper.IsConnected();

            if (IsOnline && IsServerAvailable)
            {
                using (var context = await _dbContextFactory.CreateDbContextAsync())
                {
                    // Any SyncLogs row with IsSynced false makes the method return false even when
                    // the network and the server are both up.
                    var unsyncedRecords = context.SyncLogs.Any(s => s.IsSynced == false);

                    if (unsyncedRecords)
                    {
                        return false;
                    }
                }
            }
        
            return  IsOnline && IsServerAvailable;
        }
        public void HandleConnection()
        {
            // Subscribers are notified on both gain and loss, so they must read _isConnected to
            // tell which one happened.
            OnConnect?.Invoke();

            if (_isConnected == false)
            {
                
                Console.WriteLine($"----------------------------------------");
                Console.WriteLine($"INTERNET CONNECTION LOST");
                Console.WriteLine($"----------------------------------------");
              
            }
        }
    }
}
