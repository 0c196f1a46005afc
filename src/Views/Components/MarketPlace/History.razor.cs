/*
 * Shows the signed-in user's mealplan purchase history at /marketplace/history and lets them
 * cancel, swap or ask for support on each order. Initialization redirects away when the system is
 * closed, unavailable or the user is not authenticated, then hands the OrderHistoryChanged
 * delegate to the mealplan service, whose callback UpdateOrderHistory stores the orders and
 * re-renders. The render tree is built by hand: a skeleton while loading, then one card per order
 * from BuildAction, with a cost table from BuildCostRow. Cancel and swap run in two steps: a
 * button click records the pending action ID, and the matching modal's Save Changes callback
 * performs the call, logs telemetry and reloads the history.
 */
using EvlaLio.Client.Callbacks;
using EvlaLio.Client.Components;
using EvlaLio.Client.Extensions;
using EvlaLio.Client.Interfaces;
using BlazorApplicationInsights.Interfaces;
using BlazorApplicationInsights.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Models.API;
using Models.Database;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Action = System.Action;

namespace EvlaLio.Client.Views.Components.MarketPlace
{
    [Route("/marketplace/history")]
    public class History : ComponentBase
    {
        /// <summary>
        /// One placeholder table row with two pulsing cells, reused to build SkeletonTable and
        /// LoadingSkeleton.
        /// </summary>
        private const string SkeletonRow =
            "<tr><td class=\"text-left\"><span class=\"skeleton-loader\">&nbsp;</span></td>" +
            "<td class=\"text-right\"><span class=\"skeleton-loader\">&nbsp;</span></td></tr>";

        private const string SkeletonTable =
            "<table class=\"table table-striped\" style=\"width:100%;\"><tbody>" + SkeletonRow + SkeletonRow + "</tbody></table>";

        /// <summary>
        /// Raw markup shown while isLoading is true; it follows the layout of one order card
        /// (header, three cost tables with the middle one hidden, three action buttons) so the page
        /// keeps its shape until the data arrives.
        /// </summary>
        private const string LoadingSkeleton =
            "<div class=\"card-body p-2 mb-4\"><div class=\"card card-default\">" +
            "<div class=\"card-header gt-background-gold\"><div class=\"text-left pr-5\"><h5>&nbsp;</h5></div></div>\r\n" +
            "<div class=\"card-body p-2\"><table class=\"table\"><thead class=\"thead-dark\"><tr><th class=\"text-left\"></th>\r\n<th>&nbsp</th></tr></thead>\r\n" +
            "<tbody>" +
            "<tr><td colspan=\"2\">" + SkeletonTable + "</td></tr>\r\n" +
            "<tr hidden><td colspan=\"2\">" + SkeletonTable + "</td></tr>\r\n" +
            "<tr><td colspan=\"2\">" + SkeletonTable + "</td></tr>" +
            "</tbody></table>\r\n" +
            "<div class=\"d-flex flex-wrap\">" +
            "<div class=\"flex-fill\"><div><button class=\"btn btn-warning gt-history-button mt-2 mr-2 skeleton-loader\">&nbsp;</button>\r\n<div class=\"clear-fix\"></div></div>\r\n<p>\r\n&nbsp;\r\n</p></div>" +
            "<div class=\"flex-fill\"><div><button class=\"btn btn-warning  gt-history-button mt-2 mr-2 skeleton-loader\">&nbsp;</button>\r\n<div class=\"clear-fix\"></div></div>\r\n<p>\r\n&nbsp;\r\n</p></div>" +
            "<div class=\"flex-fill\"><div><button class=\"btn btn-warning gt-history-button mt-2 mr-2 skeleton-loader\">&nbsp;</button></div></div>" +
            "</div></div></div></div>";

        [Inject]
        private IApplicationInsights AppInsights { get; set; }

        [Inject]
        private ITokenService TokenService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IMealplanService MealplanService { get; set; }

        /// <summary>
        /// Navigation link settings from the service; only the entry with Code "LINK_HELP" is used,
        /// and it becomes helpLink.
        /// </summary>
        public List<GtConfigSetting> gtConfigSettings = new();
        List<Mealplan> mealplans = new List<Mealplan>();
        List<PurchasedPlanResponse> actions = new List<PurchasedPlanResponse>();
        List<string> terms = new List<string>();
        string Message = "";
        /// <summary>
        /// Starts true so the first render shows the skeleton; UpdateOrderHistory clears it and
        /// LoadMealplans sets it again on each reload.
        /// </summary>
        bool isLoading = true;
        /// <summary>
        /// Pending selections shared between a button click and the later modal confirmation; the
        /// Pre* methods set them and CancelMealplan or SwapMealplan read them.
        /// </summary>
        long? preCancelActionID = null;
        Mealplan preSwapMealplan = null;
        long? preSwapActionID = null;
        private bool hideConfirmation = true;
        private Stopwatch? sw = null;
        private GtConfigSetting? helpLink = null;
        /// <summary>
        /// Each modal name is used twice: as the ModalWindow Name and, prefixed with '#', as the
        /// button's data-target, so the two must stay equal.
        /// </summary>
        private string ModalIdCancellation = "confirm-cancellation";
        private string ModalIdSwap = "confirm-swap";
        /// <summary>
        /// Order ID taken from the "id" query string after a purchase; it stays 0 when the
        /// parameter is absent or not a number.
        /// </summary>
        private long purchaseActionId;

        /// <summary>
        /// Raised with the loaded order list; UpdateOrderHistory is subscribed in
        /// OnInitializedAsync before the delegate is passed to the service.
        /// </summary>
        public event EventHandler<OrderHistoryChangedEventArgs> OrderHistoryChanged;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Message goes through AddContent, so status text is rendered as escaped text rather
            // than markup.
            builder.AddMarkupContent(0, "<h3>Purchase History</h3>\r\n\r\n");
            builder.AddContent(1, Message);
            builder.AddMarkupContent(2, "\r\n\r\n");

            // confirmation of a recent purchase
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "alert alert-success");
            builder.AddAttribute(5, "role", "alert");
            // Blazor omits a boolean attribute whose value is false, so the success alert appears
            // only when hideConfirmation is false.
            builder.AddAttribute(6, "hidden", hideConfirmation);
            builder.AddMarkupContent(7, "\r\n    Your mealplan purchase was successfully recorded. You will receive an email when it is applied to your account. ");
            builder.AddMarkupContent(8, "<a href=\"/marketplace\">Go back to the marketplace.</a>");
            builder.CloseElement();

            builder.OpenComponent<BannerMessage>(9);
            builder.AddAttribute(10, "PageBannerNumber", 1);
            builder.CloseComponent();
            builder.OpenComponent<BannerMessage>(11);
            builder.AddAttribute(12, "PageBannerNumber", 2);
            builder.CloseComponent();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "id", "maindiv");
            builder.AddAttribute(15, "class", "justify-content-center");
            // Three outcomes: the skeleton while loading, the order cards once a non-empty list
            // has arrived, or the empty notice for a null or empty list.
            if (isLoading)
            {
                builder.AddMarkupContent(16, LoadingSkeleton);
            }
            else if (actions != null && actions.Any())
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "gt-card-fullwidth text-center mx-2 my-2");
                foreach (var action in actions)
                {
                    // Each order gets its own region, so BuildAction can number its frames from 0
                    // without clashing with the sequence numbers used here.
                    builder.OpenRegion(19);
                    BuildAction(builder, action);
                    builder.CloseRegion();
                }
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(20, "<div>No actions to cancel</div>");
            }
            builder.CloseElement();

            builder.OpenComponent<ModalWindow>(21);
            builder.AddAttribute(22, "Name", ModalIdCancellation);
            builder.AddAttribute(23, "Title", "Confirm Cancellation");
            builder.AddAttribute(24, "OnSaveChanges", (Action)CancelMealplan);
            // Each modal's OnSaveChanges is the second step of its flow and acts on the ID stored
            // by the earlier click.
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(0, "\r\n\r\n    To confirm your cancellation, click the Save Changes button below.\r\n")));
            builder.CloseComponent();

            builder.OpenComponent<ModalWindow>(26);
            builder.AddAttribute(27, "Name", ModalIdSwap);
            builder.AddAttribute(28, "Title", "Confirm Swap");
            builder.AddAttribute(29, "OnSaveChanges", (Action)SwapMealplan);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(0, "\r\n\r\n    This plan can be swapped for ");
                // Filled from preSwapMealplan, which PreSwapMealplan sets on the swap button click
                // before this modal body is shown.
                content.AddContent(1, preSwapMealplan?.Name);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one order card: a header with date, order number and total, a table of cost
        /// lines, and buttons for the actions the order allows. Sequence numbers restart at 0
        /// because the caller wraps each call in its own region.
        /// </summary>
        private void BuildAction(RenderTreeBuilder builder, PurchasedPlanResponse action)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card-body p-2 mb-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card card-default");

            // order header
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header gt-background-gold d-flex ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "text-left pr-5");
            builder.AddMarkupContent(8, "<strong class=\"d-none d-sm-block\">Order Placed:</strong> ");
            builder.AddContent(9, action.PurchaseDateTime);
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "pr-5 flex-fill");
            builder.AddMarkupContent(12, "<strong>Order Number:</strong> ");
            // Order numbers are zero-padded to ten digits, e.g. ActionID 42 shows as "0000000042".
            builder.AddContent(13, action?.ActionID?.ToString().PadLeft(10, '0'));
            builder.CloseElement();
            builder.OpenElement(14, "div");
            builder.AddMarkupContent(15, "<strong><span class=\"d-none d-sm-block\">Total </span>Price:</strong> ");
            // "C0" is currency with no decimal places in the current culture, e.g. 1200 shows as
            // "$1,200" under en-US.
            builder.AddContent(16, action?.TotalCost?.ToString("C0"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "card-body p-2");

            // cost breakdown
            builder.OpenElement(19, "table");
            builder.AddAttribute(20, "class", "table");
            builder.OpenElement(21, "thead");
            builder.AddAttribute(22, "class", "thead-dark");
            builder.OpenElement(23, "tr");
            builder.OpenElement(24, "th");
            builder.AddAttribute(25, "class", "text-left");
            builder.AddContent(26, action?.Mealplan.Name);
            builder.AddContent(27, " ");
            builder.OpenElement(28, "span");
            // Hides the term suffix when there is no term.
            builder.AddAttribute(29, "hidden", action?.Term == null);
            builder.AddContent(30, "(");
            builder.AddContent(31, action?.Term?.TermName);
            builder.AddContent(32, ")");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, "<th>Price</th>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(34, "tbody");
            builder.OpenRegion(35);
            // The three cost lines share RemoveDateTime, so every refund line of an order shows
            // the same refund date.
            BuildCostRow(builder, "Mealplan Cost", action?.MealplanCost, action?.MealplanCostRefund, action?.RemoveDateTime);
            builder.CloseRegion();
            builder.OpenRegion(36);
            BuildCostRow(builder, "Buzz Card Funds", action?.BuzzCardFundsCost, action?.BuzzCardFundsCostRefund, action?.RemoveDateTime);
            builder.CloseRegion();
            builder.OpenRegion(37);
            BuildCostRow(builder, "Dining Dollars", action?.DiningDollarsCost, action?.DiningDollarsCostRefund, action?.RemoveDateTime);
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();

            // available actions
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "d-flex flex-wrap");
            // The cancel block appears only for cancelable orders; its date shows CancelBy.
            if (action != null && action.IsCancelable)
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "flex-fill");
                builder.OpenElement(42, "div");
                builder.OpenElement(43, "button");
                builder.AddAttribute(44, "id", "btn_cancel_" + action.ActionID);
                builder.AddAttribute(45, "class", "btn btn-warning gt-history-button mt-2 mr-2");
                builder.AddAttribute(46, "data-toggle", "modal");
                // Bootstrap's data-toggle/data-target open the modal in the browser, while onclick
                // records which order the modal will act on.
                builder.AddAttribute(47, "data-target", "#" + ModalIdCancellation);
                builder.AddAttribute(48, "data-action-id", action.ActionID);
                // The foreach variable is a fresh variable on each iteration, so each button's
                // lambda keeps its own order's ActionID.
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PreCancelMealplan(action.ActionID)));
                builder.AddMarkupContent(50, "<h5>Cancel me!</h5>");
                builder.CloseElement();
                builder.AddMarkupContent(51, "<div class=\"clear-fix\"></div>");
                builder.CloseElement();
                builder.OpenElement(52, "p");
                builder.AddMarkupContent(53, "\r\n    Available to Cancel until ");
                builder.AddContent(54, action.CancelBy?.ToShortDateString());
                builder.CloseElement();
                builder.CloseElement();
            }
            if (action != null && action.IsSwappable)
            {
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "flex-fill");
                builder.OpenElement(57, "div");
                builder.OpenElement(58, "button");
                builder.AddAttribute(59, "id", "btn_swap_" + action.ActionID);
                builder.AddAttribute(60, "class", "btn btn-warning  gt-history-button mt-2 mr-2");
                builder.AddAttribute(61, "data-toggle", "modal");
                builder.AddAttribute(62, "data-target", "#" + ModalIdSwap);
                // Stores the ID and looks up the swap target before the swap modal shows its text.
                builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PreSwapMealplan(action.ActionID)));
                builder.AddMarkupContent(64, "<h5>Swap me!</h5>");
                builder.CloseElement();
                builder.AddMarkupContent(65, "<div class=\"clear-fix\"></div>");
                builder.CloseElement();
                builder.OpenElement(66, "p");
                builder.AddMarkupContent(67, "\r\n    Available to Swap until ");
                builder.AddContent(68, action.SwapBy?.ToShortDateString());
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "flex-fill");
            builder.OpenElement(71, "div");
            builder.OpenElement(72, "button");
            builder.AddAttribute(73, "id", "btn_help_" + action?.ActionID);
            builder.AddAttribute(74, "class", "btn btn-warning gt-history-button mt-2 mr-2");
            builder.AddAttribute(75, "data-action-id", action?.ActionID);
            // Every order card shows the support button, whatever its cancel or swap state.
            builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetHelp));
            builder.AddMarkupContent(77, "<h5>Request Support</h5>");
            builder.CloseElement();
            builder.CloseElement();
            // A refunded order, flagged by IsRemoved or a RemoveDateTime, shows only the refund
            // notice; otherwise a notice is added for each action that is not allowed.
            if (action != null && (action.IsRemoved || action.RemoveDateTime.HasValue))
            {
                builder.AddMarkupContent(78, "<p><i class=\"bi bi-cash-coin\"></i> This plan has been refunded.</p>");
            }
            else
            {
                if (action != null && !action.IsCancelable)
                {
                    builder.AddMarkupContent(79, "<p><i class=\"bi bi-x-octagon\"></i> This plan cannot be canceled.</p>");
                }
                if (action != null && !action.IsSwappable)
                {
                    builder.AddMarkupContent(80, "<p><i class=\"bi bi-repeat\"></i> This plan cannot be swapped.</p>");
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one cost line as a nested table with the cost row and an optional refund row
        /// below it.
        /// </summary>
        private static void BuildCostRow(RenderTreeBuilder builder, string label, decimal? cost, decimal? refund, DateTime? removeDateTime)
        {
            builder.OpenElement(0, "tr");
            // The whole line is hidden unless cost is above zero; a null cost compares false with
            // 0, so it is hidden too.
            builder.AddAttribute(1, "hidden", !(cost > 0));
            builder.OpenElement(2, "td");
            builder.AddAttribute(3, "colspan", "2");
            builder.OpenElement(4, "table");
            builder.AddAttribute(5, "class", "table table-striped");
            builder.AddAttribute(6, "style", "width:100%;");
            builder.OpenElement(7, "tbody");

            builder.OpenElement(8, "tr");
            builder.OpenElement(9, "td");
            builder.AddAttribute(10, "class", "text-left");
            builder.AddContent(11, label);
            builder.CloseElement();
            builder.OpenElement(12, "td");
            builder.AddAttribute(13, "class", "text-right");
            builder.AddContent(14, cost?.ToString("C0"));
            builder.CloseElement();
            builder.CloseElement();

            // refund line
            builder.OpenElement(15, "tr");
            // The refund row shows only when a refund amount exists; its label is the removal date
            // and time, or "Processing" when no RemoveDateTime is set yet.
            builder.AddAttribute(16, "hidden", refund == null);
            builder.OpenElement(17, "td");
            builder.AddAttribute(18, "class", "text-left");
            builder.AddMarkupContent(19, "\r\n    - Refund (");
            builder.AddContent(20, removeDateTime is DateTime removed
                ? $"{removed.ToShortDateString()} {removed.ToShortTimeString()}"
                : "Processing");
            builder.AddMarkupContent(21, ")\r\n");
            builder.CloseElement();
            builder.OpenElement(22, "td");
            builder.AddAttribute(23, "class", "text-right");
            builder.AddContent(24, "(");
            builder.AddContent(25, refund?.ToString("C0"));
            builder.AddContent(26, ")");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Checks run in order: closed, then unavailable, then not authenticated, each navigating
        /// away and returning, so the stopwatch and data loading start only for a signed-in user on
        /// an open system.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // if the system is closed, then go to the closed page
            if (await MealplanService.IsClosed())
            {
                NavigationManager.NavigateTo("/closed");

                return;
            }

            // check for system availability
            if (await MealplanService.IsAvailable() == false)
            {
                NavigationManager.NavigateTo("/system-unavailable");

                return;
            }

            sw = Stopwatch.StartNew();

            // if user isn't logged in, then redirect to login page
            // the downside here is that the page loads, but no data shows up before the page is redirected to login.
            // only necessary for pages which require authentication. You will get an error that you must be logged on to access data if you don't do this.
            // Checked after the availability checks, so closed or unavailable states take
            // precedence over the login redirect.
            if (await MealplanService.IsAuthenticatedAsync() == false)
            {
                NavigationManager.NavigateTo("/login");
                return;
            }

            // has there been a recent purchase
            string id = NavigationManager.QueryString("id");
            if (id != null)
            {
                // TryParse sets the out value to 0 on failure, so an id such as "abc" leaves
                // purchaseActionId at 0 and hides the confirmation.
                long.TryParse(id, out purchaseActionId);
            }

            // subscribe to cache update event
            OrderHistoryChanged += UpdateOrderHistory;

            // Not awaited; loading the navigation links below continues while the order history
            // request is in flight.
            LoadMealplans();

            gtConfigSettings = await MealplanService.GetNavigationalLinksAsync();
            // Code is compared with an ordinal Equals; if the settings list is null, helpLink
            // stays null and GetHelp does nothing.
            helpLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_HELP"));
        }
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // sw stays null when initialization redirected before starting it. It is never reset,
            // so each render logs the total time since initialization.
            if (sw is not null)
            {
                Console.WriteLine($"Render took: {sw.ElapsedMilliseconds}ms");
            }

            return base.OnAfterRenderAsync(firstRender);
        }

        protected override async Task OnParametersSetAsync()
        {

        }

        /// <summary>
        /// Puts the page back into its loading state and asks the service for the order history,
        /// passing the current OrderHistoryChanged delegate through which the result comes back.
        /// </summary>
        private async void LoadMealplans()
        {
            isLoading = true;

            await MealplanService.GetOrderHistoryFromCache(OrderHistoryChanged);
        }

        /// <summary>
        /// Callback for the loaded history: stores the orders, leaves the loading state, works out
        /// whether to show the purchase confirmation and requests a render. Exceptions are written
        /// to the console, so a failure here leaves the page as it was.
        /// </summary>
        private void UpdateOrderHistory(object sender, OrderHistoryChangedEventArgs e)
        {
            try
            {
                actions = e.purchasedPlans;

                // Distinct term names sorted in descending order, e.g. Fall, Spring, Fall and a
                // null term give Spring, Fall, null; when actions is null the previous list is
                // kept.
                terms = actions?.Select(x => x.Term?.TermName).Distinct().OrderByDescending(x => x).ToList() ?? terms;

                isLoading = false;
                // The alert shows only when a purchase ID was given and appears in the loaded
                // orders, e.g. ?id=42 with an order whose ActionID is 42 sets hideConfirmation to
                // false.
                hideConfirmation = purchaseActionId == 0 || actions == null || actions.Any(a => a.ActionID.Equals(purchaseActionId)) == false;

                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        private async void PreCancelMealplan(long? actionID)
        {
            preCancelActionID = actionID;

        }
        private async void PreSwapMealplan(long? actionID)
        {
            preSwapActionID = actionID;
            // Looks up the clicked order in the loaded list and keeps the plan it can be swapped
            // for, which the swap modal displays by name.
            this.preSwapMealplan = actions.Where(x => x.ActionID == actionID).FirstOrDefault().SwappableWithOption;
        }

        /// <summary>
        /// Confirms a cancellation picked earlier with the cancel button; it returns without doing
        /// anything if no order was picked.
        /// </summary>
        private async void CancelMealplan()
        {
            if (preCancelActionID == null)
            {
                return;
            }

            long actionID = preCancelActionID.Value;

            // The service's string result is treated as success only when it is exactly "ok".
            string result = await MealplanService.CancelPlan(actionID);

            var GTID = await GetGTID();
            var logRequest = new Dictionary<string, object>
            {
                { "ActionID", actionID },
                { "GTID", GTID }
            };

            // The "Cancelled" event is logged for every attempt; on failure the same object is
            // renamed and logged a second time, so a failed cancel produces two events with the
            // same properties.
            EventTelemetry eventTelemetry = new()
            {
                Name = "Cancelled",
                Properties = logRequest
            };

            // log to app insights
            await AppInsights.TrackEvent(eventTelemetry);
            await AppInsights.Flush();

            if (result == "ok")
            {
                Message = "action cancelled";
            }
            else
            {
                Message = "error cancelling action.";

                eventTelemetry.Name = "ERROR - Cancelled";
                await AppInsights.TrackEvent(eventTelemetry);
                await AppInsights.Flush();
            }

            // Reloading sets isLoading, so the skeleton shows until the service delivers the
            // refreshed history through UpdateOrderHistory.
            LoadMealplans();

            StateHasChanged();
        }
        /// <summary>
        /// Confirms a swap picked earlier with the swap button; it follows the same steps and
        /// logging pattern as CancelMealplan, with SwapPlan and "Swapped" events.
        /// </summary>
        private async void SwapMealplan()
        {
            if (preSwapActionID == null)
            {
                return;
            }

            long actionID = preSwapActionID.Value;

            string result = await MealplanService.SwapPlan(actionID);

            var GTID = await GetGTID();
            var logRequest = new Dictionary<string, object>
            {
                { "ActionID", actionID },
                { "GTID", GTID }
            };

            EventTelemetry eventTelemetry = new()
            {
                Name = "Swapped",
                Properties = logRequest
            };

            // log to app insights
            await AppInsights.TrackEvent(eventTelemetry);
            await AppInsights.Flush();

            // As with cancellation, only the exact string "ok" counts as success.
            if (result == "ok")
            {
                Message = "action swapped";
            }
            else
            {
                Message = "error swapping action.";

                eventTelemetry.Name = "ERROR - Swapped";
                await AppInsights.TrackEvent(eventTelemetry);
                await AppInsights.Flush();
            }

            LoadMealplans();

            StateHasChanged();
        }

        /// <summary>
        /// Returns the value of the first claim of type "GTID" from the token service; First throws
        /// InvalidOperationException when no such claim exists, and that happens after the cancel
        /// or swap call has already run.
        /// </summary>
        private async Task<string> GetGTID()
        {
            return (await TokenService.GetClaims()).First(c => c.Type == "GTID").Value;
        }

        /// <summary>
        /// Navigates to the configured help link, and does nothing when no "LINK_HELP" setting or
        /// value was loaded.
        /// </summary>
        private void GetHelp()
        {
            if (helpLink != null && helpLink.Value != null)
            {
                NavigationManager.NavigateTo(helpLink.Value);
            }
        }
    }
}
