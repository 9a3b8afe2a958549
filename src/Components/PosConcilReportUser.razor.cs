/*
 * Code-behind for a component that reconciles one shift user's cash handover against the shift
 * report. On each parameter set it loads permissions, cashier, company, profile, currencies, the
 * user's reconciliation rows and the report, and adds blank denomination lines to rows that have
 * not been saved yet. Edits go through CountDenomination and Changehappend, which recompute each
 * row's gain or loss and the running total, while TempCashHandoverRecord keeps a snapshot that
 * discard restores. FundsSave saves when needed and fetches the breakdown report; closing that
 * report notifies the parent through ShiftUser.
 */
#pragma warning disable

using PointOfSale.Shared.ViewModels.POS;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using PointOfSale.Client.Enums;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Client.Shared;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;
using Syncfusion.Blazor.Grids;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PointOfSale.Client.Components
{
	public partial class PosConcilReportUser
	{
		[Parameter]
		public ShiftUserBaseView SelectedRow { get; set; } = new();

		[Parameter]
		public EventCallback<ShiftUserBaseView> ShiftUser { get; set; } = EventCallback<ShiftUserBaseView>.Empty;

		[Parameter]
		public EventCallback performReconcilationLater { get; set; } = EventCallback.Empty;

		public ConcilReportView ConcilReportData { get; set; } = new();

		public CompanyView CompanyInfo { get; set; } = new();

		public ShiftView ShiftInfo { get; set; } = new();

		public PosProfileView Profile { get; set; } = new();

		public List<Currency> ActivePosDenominations { get; set; } = new();

		public Currency SelectedPosDenomination { get; set; } = new();

		public ShiftUserBaseView CashierInfo { get; set; } = new();

		/// <summary>
		/// Working rows bound to the form; Changehappend and CountDenomination reach them by list
		/// index.
		/// </summary>
		public List<UserReconciliation> CashHandoverRecord { get; set; } = new();

		/// <summary>
		/// Deep snapshot refreshed by CloneData after loading and after each save; ConfirmDiscard
		/// copies from it.
		/// </summary>
		public List<UserReconciliation> TempCashHandoverRecord { get; set; } = new();

		public Currency SelectedCurrency { get; set; } = new();

		public string MachineName { get; set; } = string.Empty;

		public string Base64 { get; set; } = string.Empty;

		/// <summary>
		/// Index into CashHandoverRecord of the row whose denominations are being counted; set by
		/// ShowDenomination.
		/// </summary>
		public int SelectedIndex { get; set; } = 1;

		private bool _ShowBreakdownReport;

		[Parameter]
		public int Id { set; get; }

		[Parameter]
		public int ShiftId { set; get; }

		[Parameter]
		public int ShiftUserId { set; get; }

		/// <summary>
		/// Only a change from true to false calls ConfirmFundsSave, so closing the report tells the
		/// parent; setting the current value again does nothing.
		/// </summary>
		public bool ShowBreakdownReport
		{
			get => _ShowBreakdownReport;
			set
			{
				if (_ShowBreakdownReport != value)
				{
					_ShowBreakdownReport = value;
					if (!value)
					{
						ConfirmFundsSave();
					}
				}
			}
		}

		[Inject]
		public NavigationManager? NavigationManager { get; set; }

		[Inject]
		public ConcilReportService? concilReportService { get; set; }

		[Inject]
		public DictionaryService DictionaryService { get; set; } = default!;

		[Inject]
		public HelperMethods? _HelperMethods { get; set; }

		[Inject]
		public PosProfileService? posProfileService { get; set; }

		[Inject]
		public PosProfileService? currencyDenominationService { get; set; }

		[Inject]
		public PosPermissionService? posPermissionService { get; set; }

		[Inject]
		public CompanyService? companyService { get; set; }

		[Inject]
		public IToastService? toastService { get; set; }

		public bool PopulateActualValue { get; set; } = true;

		public IEnumerable<UserReconciliation>? lastUserReport { get; set; }

		public IEnumerable<Currency>? Currencies { get; set; }

		public int SelectedCurrencyIndex { get; set; }

		public bool ChangeOccured { get; set; }

		public bool ShowDiscardDialogBox { get; set; }

		public bool ShowConfirmationDialog { get; set; }

		public bool ShowCurrencyDenominationDialogBox { get; set; }

		public bool OpeningBalnaceBydenomination { get; set; }

		public bool Status { get; set; }

		public bool SavedStatus { get; set; }

		public double TotalSelectedCurrency { get; set; }

		public double TotalGainLoss { get; set; }

		public bool IsEditPage { get; set; }

		public bool IsRender { get; set; } = false;

		public bool ADD { get; set; }

		public bool EDIT { get; set; }

		public bool DELETE { get; set; }

		public bool VIEWSALESINSIGHTS { get; set; }

		/// <summary>
		/// Runs again whenever a parameter changes, reloading everything and replacing any unsaved
		/// edits.
		/// </summary>
		protected override async Task OnParametersSetAsync()
		{
			try
			{
				ValidateParameters();

				await ValidatePermissions();

				ActivePosDenominations = new List<Currency>();

				CashierInfo = await _HelperMethods.GetCashierInfo();

				CompanyInfo = await companyService.GetCompanyInfo();

				Profile = await posProfileService.GetProfile();

				MachineName = CashierInfo != null ? string.IsNullOrEmpty(CashierInfo.MachineName) ? "" : CashierInfo.MachineName : "";

				// Denomination counting starts on when the profile has the denomination handover
				// policy active.
				OpeningBalnaceBydenomination = Profile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.CashHandoverBasedOnCurrencyDenominations && policy.IsActive);

				Currencies = await currencyDenominationService.GetCurrencies();

				CashHandoverRecord = (await concilReportService.GetUserReconciliation(ShiftId, Id, ShiftUserId)).ToList();

				// When no row has Id 0, every row is already stored, so the page edits them; saved
				// denomination counts then force denomination entry on.
				if(!CashHandoverRecord.Any(v => v.Id == 0))
				{
					IsEditPage = true;
					if (CashHandoverRecord.Any(v=>v.ActualValueDenomination.Any()))
					{
						OpeningBalnaceBydenomination = true;
						PopulateActualValue = false;
					}
				}
				else
				{
					if (Profile.PosProfilePolicies.Any(V => V.PolicyId == Policies.CashHandoverBasedOnCurrencyDenominations && V.IsActive))
					{
						OpeningBalnaceBydenomination = true;
					}
					// Only cash (type 1) and foreign currency rows are seeded: actual value starts
					// at 0 when it will be counted, else at book value, and each denomination of
					// the row's currency gets one line with count 0, e.g. a currency with 5
					// denominations adds 5 lines.
					foreach (var item in CashHandoverRecord.Where(v => v.PaymentTypeId == 1 || v.PaymentTypeId == PaymentTypes.ForeignCurrency))
					{
						item.ActualValue = OpeningBalnaceBydenomination ? 0 : item.BookValue;
						item.ActualValueDenomination ??= new();
						item.ActualValueDenomination.AddRange(Currencies.Where(v => v.Id == item.CurrencyId)
							.SelectMany(v => v.PosCurrencyDenominations)
							.Select(v => new UserReconciliationDenominationView
							{
								Id = 0,
								UserReconciliationId = item.Id,
								PosCurrenciesId = (byte)item.CurrencyId,
								PosCurrencyDenominationsId = v.Id,
								DenominationValue = (double)v.DenominationValue,
								DenominationUnit = v.DenominationUnit,
								PaymentTypeId = item.PaymentTypeId,
								Count = 0
							}));
					}
				}

				ConcilReportData = await concilReportService.GetUserConcilreport(ShiftId, Id, ShiftUserId, DictionaryService.IsEnglish);
				// Rounded to the company's decimal places, e.g. 3.14159 with 2 places becomes
				// 3.14.
				ConcilReportData.Discount = Math.Round(ConcilReportData.Discount, (int)CompanyInfo.DecimalPlaces);

				ConcilReportData.Returns = Math.Round(ConcilReportData.Returns, (int)CompanyInfo.DecimalPlaces);

				IsRender = true;

				// Snapshot is taken after seeding, so discard returns to the seeded rows and not
				// to the server data.
				CloneData();
				TotalGainLossCalculation();
			}

			catch (Exception ex)
			{
				// The error is shown to the user. IsRender is only set after a full load.
				toastService?.ShowError(ex.Message);
			}
		}

		private void ValidateParameters()
		{
			if (Id == 0 || ShiftId == 0 || ShiftUserId == 0)
			{
				NavigationManager.NavigateTo("/", false, false);
				return;
			}
		}

		private async Task ValidatePermissions()
		{
			var permissions = await posPermissionService.GetUserPermissions();
			ADD = permissions.ContainsKey("FUNDS ADD");
			// Editing also needs a shift that is not closed; IsClosed being false or null both
			// pass.
			EDIT = permissions.ContainsKey("FUNDS EDIT") && ShiftInfo != null && ShiftInfo?.IsClosed != true;
			DELETE = permissions.ContainsKey("FUNDS DELETE");
			VIEWSALESINSIGHTS = permissions.ContainsKey("Allow Viewing Sales Insights");

			// Follows the sales insights permission, though loading saved denomination counts
			// clears it later.
			PopulateActualValue = permissions.ContainsKey("Allow Viewing Sales Insights");
		}

		public void CloneData()
		{
			TempCashHandoverRecord = CashHandoverRecord.Select(v => v.Clone()).ToList();
		}

		public void Discard()
		{
			ShowDiscardDialogBox = true;
		}

		public void ConfirmDiscard()
		{
			// Cloned again so later edits leave the snapshot intact for another discard.
			CashHandoverRecord = TempCashHandoverRecord.Select(v => v.Clone()).ToList();
			TotalGainLossCalculation();
			StateHasChanged();
			ChangeOccured = false;
		}

		public void Save()
		{
			ShowConfirmationDialog = true;
		}

		public async Task ConfirmSave()
		{
			// Stored rows are updated in place; new rows are posted and replaced by what the
			// server returns.
			if (IsEditPage)
			{
				await concilReportService.EditUserData(CashHandoverRecord, ShiftId, Id);
			}
			else
			{
				CashHandoverRecord = (await concilReportService.SaveUserData(CashHandoverRecord, ShiftId))
					.UserReconciliations.Select(v=>v.Clone()).ToList();
				
				// Keeps only this shift user's saved rows, with the Ids the server gave them.
				CashHandoverRecord = CashHandoverRecord.Where(v => v.ShiftUserId == ShiftUserId).ToList();

				// Later saves on this page go through EditUserData.
				IsEditPage = true;
			}
			// The snapshot now matches the saved rows, and the two flags let FundsSave skip a save
			// that is not needed.
			CloneData();
			SavedStatus = true;
			ChangeOccured = false;
		}

		/// <summary>
		/// Saves only when nothing has been saved yet or the rows changed after the last save.
		/// </summary>
		public async Task FundsSave()
		{
			// If the data is not saved yet, or was changed since, save it first
			if (!SavedStatus || ChangeOccured)
			{
				await ConfirmSave();
			}

			// Get the Base64 String for the current concilreport
			Base64 = await concilReportService.Getbreakdownreport(ShiftId, Id, ShiftUserId, OpeningBalnaceBydenomination);

			// Then only show the breakdown report
			ShowBreakdownReport = true;
		}

		public async Task ConfirmFundsSave()
		{
			// Status 3 is written on the parent's row; the callback is raised even when
			// SelectedRow is null.
			if (SelectedRow != null)
				SelectedRow.StatusId = 3;
			await ShiftUser.InvokeAsync(SelectedRow);
		}

		public async Task performlater()
		{
			await performReconcilationLater.InvokeAsync();
		}

		public void Changehappend(int i)
		{
			// Local cash (type 1 with no exchange rate) is compared with report cash plus opening
			// balance, e.g. cash 500 and opening 100 with actual 580 gives -20; all other rows are
			// compared with book value.
			if (CashHandoverRecord[i].PaymentTypeId == 1 && CashHandoverRecord[i].ExchangeRate is null)
			{
				CashHandoverRecord[i].GainLoss = CashHandoverRecord[i].ActualValue
				                                 - (ConcilReportData.Cash + ConcilReportData.OpeningBalance);
			}

			//foreign currency
			else if (CashHandoverRecord[i].PaymentTypeId == 1 && CashHandoverRecord[i].ExchangeRate != null)
			{
				CashHandoverRecord[i].GainLoss = CashHandoverRecord[i].ActualValue
				                                 - CashHandoverRecord[i].BookValue;
			}
			else CashHandoverRecord[i].GainLoss = CashHandoverRecord[i].ActualValue - CashHandoverRecord[i].BookValue;

			TotalGainLossCalculation();
			// Only this path rounds the total; ConfirmDiscard and loading leave it unrounded.
			TotalGainLoss = Math.Round(TotalGainLoss, (int)CompanyInfo.DecimalPlaces);
			ChangeOccured = true;
		}

		public void TotalGainLossCalculation()
		{
			TotalGainLoss = 0;
			foreach (var userreconview in CashHandoverRecord)
			{
				// Foreign currency gain or loss is converted with its exchange rate, e.g. 10 at
				// rate 3.75 adds 37.5; other rows add their gain or loss as is.
				if (userreconview.PaymentTypeId == 1 && userreconview.ExchangeRate is null)
				{
					TotalGainLoss = TotalGainLoss + userreconview.GainLoss;
				}
				else if (userreconview.PaymentTypeId == 1 && userreconview.ExchangeRate != null)
				{
					TotalGainLoss = TotalGainLoss + (userreconview.GainLoss * userreconview.ExchangeRate).Value;
				}
				else
				{
					TotalGainLoss = TotalGainLoss + userreconview.GainLoss;
				}
			}
		}

		public void ShowDenomination(int CurrencyId, int index)
		{
			// Currency Id 0 stands for the company's main currency; First throws when the Id is
			// not among Currencies.
			var Currencyid = CurrencyId == 0 ? CompanyInfo.MainCurrencyId.Value : (byte)CurrencyId;
			SelectedCurrency = Currencies.First(v => v.Id == Currencyid);

			SelectedIndex = index;
			CountDenomination();
			ShowCurrencyDenominationDialogBox = true;
		}

		public void CountDenomination()
		{
			TotalSelectedCurrency = 0;
			// Sums value times count over the row's denomination lines, e.g. 3 × 50 + 2 × 10 =
			// 170, then stores it as the actual value and recomputes gain or loss.
			foreach (var currency in CashHandoverRecord[SelectedIndex]
				         .ActualValueDenomination)
			{
				TotalSelectedCurrency = TotalSelectedCurrency + (currency.DenominationValue * currency.Count);
			}

			CashHandoverRecord[SelectedIndex].ActualValue = TotalSelectedCurrency;
			Changehappend(SelectedIndex);
			StateHasChanged();
		}

		public void Enter(KeyboardEventArgs e)
		{
			// Both the main Enter key and the keypad Enter recount the denominations.
			if (e.Code == "Enter" || e.Code == "NumpadEnter")
			{
				CountDenomination();
			}
		}
	}
}
