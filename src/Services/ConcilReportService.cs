/*
 * Wraps the server's POS report endpoints for a cashier's shift: fetching a sales statement and
 * funds reconciliation, creating or editing that reconciliation, and downloading the cash handover
 * report. Every call goes through HttpClientHelper, with the identifiers passed as query-string
 * values or route segments.
 */
using PointOfSale.Shared.ViewModels.POS;
using PointOfSale.Client.Helpers;

namespace PointOfSale.Client.Services
{

    public class ConcilReportService
    {
        private readonly HttpClientHelper httpClientHelper;
        public ConcilReportService(HttpClientHelper httpClientHelper)
        {
            this.httpClientHelper = httpClientHelper;
        }

        public async Task<ConcilReportView> GetUserConcilreport(int ShiftId, int UserId , int ShiftUserId, bool IsEnglish)
        {
            return await httpClientHelper.Get< ConcilReportView>($"api/PosReports/UserSalesStatment?ShiftId={ShiftId}&UserId={UserId}&ShiftUserId={ShiftUserId}");
        }

        public async Task<IEnumerable<UserReconciliation>> GetUserReconciliation(int ShiftId, int UserId, int ShiftUserId)
        {
            return await httpClientHelper.Get<IEnumerable<UserReconciliation>>($"api/PosReports/GetUserFundsReconciliation?ShiftId={ShiftId}&UserId={UserId}&ShiftUserId={ShiftUserId}");
        }
      
        public async Task<ReportHeader> SaveUserData(IEnumerable<UserReconciliation> userReconciliations, int shiftId)
        {
            // Creates the reconciliation rows with the helper's Add call; the shift id travels in
            // the route, while the rows form the body.
            return await httpClientHelper.Add<ReportHeader, IEnumerable<UserReconciliation>>($"api/PosReports/CreateUserFundsReconciliation/{shiftId}", userReconciliations);
        }
        
        public async Task<ReportHeader> EditUserData(IEnumerable<UserReconciliation> userReconciliations, int shiftId , int UserId)
        {
            return await httpClientHelper.Update<ReportHeader, IEnumerable<UserReconciliation>>($"api/PosReports/EditUserFundsReconciliation/{shiftId}/{UserId}", userReconciliations);
        }


        public async Task<string> Getbreakdownreport(int ShiftId, int UserId, int ShiftUserId,bool ByDenomination = false)
        {

            // The endpoint takes the flag as a number, so true becomes ByDenomination=1 and false
            // becomes ByDenomination=0.
            var by = ByDenomination ? 1 : 0;
            var response = await httpClientHelper.GetArrayOfBytes($"api/CashHandoverReport?ShiftId={ShiftId}&UserId={UserId}&ShiftUserId={ShiftUserId}&ByDenomination={by}&IsPOS=1");
            // The report bytes are handed back as Base64 text; for example, the bytes 0x01 0x02
            // 0x03 become "AQID".
            return Convert.ToBase64String(response);
        }
    }
}
