/*
 * Opens a SignalR hub connection to the API host's CheckServerConnectivityHub, sending the current
 * subdomain as a request header, and reports whether that connection is live. EstablishConnection
 * builds and starts the connection, DisconnectConnection stops and disposes it, and IsConnected
 * reads its state. All three share the single _hubConnecation field, so EstablishConnection must
 * run first or IsConnected reports false. Failures while connecting are written to the console
 * instead of being thrown to the caller.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using Microsoft.AspNetCore.Components.Infrastructure;
using System.Transactions;
using PointOfSale.client.Extensions;

namespace PointOfSale.Client.Helpers
{
    using Microsoft.AspNetCore.Components;
    using System.Net.Http;

    public class CheckServerConnectivity
    {
        private HubConnection? _hubConnecation;

        private readonly NavigationManager navigationManager;
        private readonly HttpClient http;
        public CheckServerConnectivity(NavigationManager navigationManager, HttpClient http)
        {
            this.http = http;
            this.navigationManager = navigationManager;
        }

        public string ApiAddress
        {
            get { return this.http.BaseAddress.AbsoluteUri; }
            set { }
        }
        public async Task EstablishConnection()
        {
            // Use the utility method to add the subdomain header dynamically
            var subDomain = navigationManager.GetSubDomain();

            _hubConnecation = new HubConnectionBuilder()
                    .WithUrl(ApiAddress + "CheckServerConnectivityHub",options =>
                    {
                        options.Headers.Add("subdomain", subDomain);
                    })
                    .Build();


            // The client treats the server as gone after 30 seconds of silence and pings every 15
            // seconds, so two pings fit in one timeout window.
            _hubConnecation.ServerTimeout = TimeSpan.FromSeconds(30);
            _hubConnecation.HandshakeTimeout = TimeSpan.FromSeconds(15);
            _hubConnecation.KeepAliveInterval = TimeSpan.FromSeconds(15);


            _hubConnecation.Closed += async (exception) => { Console.WriteLine("Check Server Connection is Closed"); };
            try
            {
                await _hubConnecation.StartAsync();
                // A start that returns without reaching Connected is thrown into the catch below,
                // so it is logged the same way as a failed start.
                if (_hubConnecation.State == HubConnectionState.Connected)
                {
                    Console.WriteLine("Server is Available");
                    return;
                }
                throw new Exception("Server is NOT Available");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error connecting to CheckServerConnectivity hub: {e.Message}");
            }
        }
        public async Task DisconnectConnection()
        {
            try
            {
                // This does nothing until EstablishConnection has built a connection.
                if (_hubConnecation != null)
                {
                    Console.WriteLine("Disconnecting From CheckServerConnectivity Hub");
                    await _hubConnecation.StopAsync();
                    _hubConnecation?.DisposeAsync();
                }
            }
            catch (Exception)
            {

            }
        }
        public bool IsConnected()
        {
            if (_hubConnecation != null)
            {
                // Before any connection is built, the method falls through and returns false.
                return _hubConnecation?.State == HubConnectionState.Connected;
            }
            return false;
        }
    }
}
