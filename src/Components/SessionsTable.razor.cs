/*
 * Shows the current user's sessions for today as a table of start and end times, followed by the
 * total time worked and a language toggle. OnInitializedAsync loads permissions, sessions, the
 * total and the active-session flag from injected services, then either redirects to a permitted
 * page or keeps today's sessions for display. RenderSessions stays false until that loading
 * succeeds, so the table body is empty during loading and after a failure. All visible labels are
 * looked up in DictionaryService.ChosenDictionary by English keys, so the chosen language decides
 * the wording at each render.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using Microsoft.AspNetCore.Components.Rendering;

namespace PointOfSale.Client.Components
{
    /// <summary>
    /// Builds its markup in code with fixed sequence numbers, which Blazor uses to match elements
    /// between renders; the numbers repeat for every row inside the loop.
    /// </summary>
    public class SessionsTable : ComponentBase
    {
        private const string TableStyles = @"<style>
    .table-container {
        height: 50vh;
        overflow-y: scroll;
        width: 100%;
        background: white;
        text-align: center;
        box-shadow: 0 0 3px #ccc !important;
        border-radius: 1.2rem !important;
    }

    table {
        width: 100%;
        background-color: #e6e9ed;
    }

    th {
        text-align: center;
    }

    tr {
        border: 2px solid #eaeaea;
    }

    thead {
        background: var(--sn-primary);
        color: white;
    }

</style>";

        [Parameter]
        public bool lang { get; set; } = false;

        [Inject]
        public PosPermissionService posPermissionService { get; set; }

        public List<UserSessionView> userSessions { get; set; } = new List<UserSessionView>();

        /// <summary>
        /// Stays at zero, and renders as 0 hours, 0 minutes and 0 seconds, until OnInitializedAsync
        /// loads the real total.
        /// </summary>
        public TimeSpan TotalTimeWorked { get; set; } = new();

        /// <summary>
        /// Gates the table rows; it is set only after the whole loading sequence in
        /// OnInitializedAsync succeeds.
        /// </summary>
        public bool RenderSessions { get; set; } = false;

        [Inject]
        public PosUserShiftService posShiftService { get; set; }

        [Inject]
        public NavigationManager navigationManager { get; set; }

        [Inject]
        public DictionaryService DictionaryService { get; set; }

        [Inject]
        public IToastService toastService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width: 86%;");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "table-container");
            builder.OpenElement(4, "table");

            builder.OpenElement(5, "thead");
            builder.OpenElement(6, "tr");
            builder.OpenElement(7, "th");
            builder.AddContent(8, DictionaryService.ChosenDictionary["Starts"]);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n                    ");
            builder.OpenElement(10, "th");
            builder.AddContent(11, DictionaryService.ChosenDictionary["Ends"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n            ");

            builder.OpenElement(13, "tbody");
            // Rows appear only once loading has finished; a null or empty list gives an empty body
            // under the header.
            if (userSessions != null && RenderSessions)
            {
                foreach (var session in userSessions)
                {
                    builder.OpenElement(14, "tr");
                    builder.OpenElement(15, "td");
                    // The filter in OnInitializedAsync drops sessions without a start date, so
                    // Value is present for every session it assigns here.
                    builder.AddContent(16, session.StartDate.Value.ToShortTimeString());
                    builder.CloseElement();
                    builder.AddMarkupContent(17, "\n                            ");
                    builder.OpenElement(18, "td");
                    // A session with no end date is still open and is labelled with the localized
                    // "Active" word instead of a time.
                    if (session.EndDate == null)
                    {
                        builder.OpenElement(19, "span");
                        builder.AddContent(20, DictionaryService.ChosenDictionary["Active"]);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddContent(21, session.EndDate.Value.ToShortTimeString());
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n\n    ");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "d-flex flex-column gap-2");
            builder.AddAttribute(25, "style", "align-items: center; margin-top: 1rem;");
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "sessions=header");
            builder.AddContent(28, DictionaryService.ChosenDictionary["Total Hours Worked"]);
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n        ");
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "sessions=header");
            // Shows the Hours, Minutes and Seconds parts of the span; for 1:05:30 the English line
            // reads "1 hours. 5 minutes, and 30 Seconds".
            builder.AddContent(32, TotalTimeWorked.Hours);
            builder.AddContent(33, " ");
            builder.AddContent(34, DictionaryService.ChosenDictionary["hours"]);
            builder.AddContent(35, ". ");
            builder.AddContent(36, TotalTimeWorked.Minutes);
            builder.AddContent(37, " ");
            builder.AddContent(38, DictionaryService.ChosenDictionary["minutes"]);
            builder.AddContent(39, ", ");
            builder.AddContent(40, DictionaryService.ChosenDictionary["and"]);
            builder.AddContent(41, " ");
            builder.AddContent(42, TotalTimeWorked.Seconds);
            builder.AddContent(43, " ");
            builder.AddContent(44, DictionaryService.ChosenDictionary["Seconds"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(45, "\n\n");

            // The checker is checked when the language is not English, and toggling it calls
            // HandleLanguageChange.
            builder.OpenComponent<LanguageChecker>(46);
            builder.AddAttribute(47, "IsChecked", !DictionaryService.IsEnglish);
            builder.AddAttribute(48, "Change", EventCallback.Factory.Create(this, HandleLanguageChange));
            builder.CloseComponent();
            builder.AddMarkupContent(49, "\n\n\n");

            // The style block is emitted as raw markup at the end of every render so the table
            // classes above pick it up.
            builder.AddMarkupContent(50, TableStyles);
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Permissions come back as a dictionary keyed by page name; only key presence is
                // checked below.
                var allowed = await posPermissionService.GetUserPermissions();

                var results = (await posShiftService.GetSessions()).ToList();
                // Today's sessions, open or ended, by the date they started.
                results = results.Where(v => v.StartDate?.Date == DateTime.Today).ToList();
                TotalTimeWorked = await posShiftService.GetTotalHoursWorked();
                var IsActive = await posShiftService.CheckUserHasActiveSession();

                // Today's list holds an open session while the service reports no active one, so
                // the user is sent to the first permitted page in the order billing, replacement,
                // pro forma; with none of these permissions nothing happens and the list stays
                // empty.
                if (results.Any(v => v.EndDate == null) && !IsActive)
                {
                    if (allowed.ContainsKey("Billing page"))
                    {
                        navigationManager.NavigateTo("PosPage", forceLoad: false);
                    }
                    else if (allowed.ContainsKey("Replacement page"))
                    {
                        navigationManager.NavigateTo("ReplacementPage", forceLoad: false);
                    }
                    else if (allowed.ContainsKey("Pro Forma Page"))
                    {
                        navigationManager.NavigateTo("ProFormaPage", forceLoad: false);
                    }
                }
                else
                {
                    // Only in this branch is the list shown, so a redirect leaves userSessions as
                    // its initial empty list.
                    userSessions = results;
                }

                // Reached on both branches, so rows render even when no redirect happened after an
                // empty result.
                RenderSessions = true;

            }
            catch (Exception e)
            {
                // Any failure in the loading steps is logged and shown; RenderSessions stays false
                // and the total keeps its last value, zero at first.
                Console.WriteLine(e);
                toastService.ShowError(e.Message);
            }
        }

        /// <summary>
        /// The EventCallback is created with this component as receiver, so it re-renders after the
        /// switch and picks up the new dictionary.
        /// </summary>
        public void HandleLanguageChange()
        {
            DictionaryService.ChangeLanguage();
        }


    }
}
