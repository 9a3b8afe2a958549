/*
 * Reads and changes POS customer records, choosing for each call between the server API and a
 * local controller. Each method first asks the connectivity helper whether the app is online. If
 * it is, the method calls an api/PosCustomer endpoint through the HTTP helper; otherwise it
 * delegates to the matching PosCustomerController method. After an online write that returns a
 * customer, that customer is passed to HelperMethods.UpdateCustomers before being returned.
 */
using PointOfSale.Client.Helpers;
using PointOfSale.Shared.ViewModels;

namespace PointOfSale.Client.Services
{
    public class PosCustomerService(HttpClientHelper httpClientHelper, HelperMethods helperMethods, PosCustomerController customerController, ConnectivityHelper connectivityHelper)
    {
        private readonly HttpClientHelper httpClientHelper = httpClientHelper;
        private readonly HelperMethods _helperMethods = helperMethods;
        private readonly PosCustomerController _customerController = customerController;
        private readonly ConnectivityHelper _connectivityHelper = connectivityHelper;


        public async Task<PosCustomerView> CustomerDetails(string Information)
        {

            if (await _connectivityHelper.IsOnline())
            {
                // Information is appended to the URL path exactly as given, so an empty value
                // requests api/PosCustomer/Customer/.
                return await httpClientHelper.Get<PosCustomerView>("api/PosCustomer/Customer/" + Information);
            }

            return await _customerController.Customer(Information);
        }

        public async Task<PosCustomerView> AddCustomerPoints(PosCustomerPtsView PosCustomerPts)
        {

            if (await _connectivityHelper.IsOnline())
            {
                var response = await httpClientHelper.Add<PosCustomerView, PosCustomerPtsView>("api/PosCustomer/AddCustomerPoints", PosCustomerPts);
                // A null response skips the local update and goes back to the caller as null; the
                // offline controller is not tried in that case.
                if (response != null)
                {
                    await _helperMethods.UpdateCustomers(response);
                }
                return response;
            }

            return await _customerController.AddCustomerPoints(PosCustomerPts);
        }

        public async Task<PosCustomerView> AddCustomer(PosCustomerView PosCustomer)
        {
            if (await _connectivityHelper.IsOnline())
            {
                var response = await httpClientHelper.Add<PosCustomerView, PosCustomerView>("api/PosCustomer/AddCustomer", PosCustomer);

                if (response != null)
                {
                    await _helperMethods.UpdateCustomers(response);
                }

                return response;
            }

            return await _customerController.AddCustomer(PosCustomer);
        }

        public async Task<PosCustomerView> UpdateCustomerDetails(PosCustomerView PosCustomer)
        {
            if (await _connectivityHelper.IsOnline())
            {

                // Updating goes through the same Add helper as AddCustomer and differs only by
                // endpoint.
                var response = await httpClientHelper.Add<PosCustomerView, PosCustomerView>("api/PosCustomer/UpdateCustomerDetails", PosCustomer);
                if (response != null)
                {
                    await _helperMethods.UpdateCustomers(response);
                }
                return response;
            }
            return await _customerController.UpdateCustomerDetails(PosCustomer);
        }

    }
}
