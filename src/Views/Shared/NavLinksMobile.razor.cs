/*
 * Builds the compact navigation menu with the same load-then-render flow as NavLinks.
 * OnInitializedAsync asks the meal-plan service whether it is available, then loads the link
 * settings and the sign-in state, and keeps five settings matched by code. BuildRenderTree emits
 * Home, an optional Mealplan Changes entry, each configured external link, and then Logout and
 * About. Unlike NavLinks, Logout carries no breakpoint classes here, and About is added after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http;
using System.Net.Http.Json;
using System.Web;
using System.Text.Json;
using System.ComponentModel.DataAnnotations;
using BbTsClientCore;
using BbTsClientCore.Models;
using EvlaLio.Client;
using EvlaLio.Client.Components;
using EvlaLio.Client.Services;
using EvlaLio.Client.Interfaces;
using EvlaLio.Client.Views.Shared;
using Models.Database;

namespace EvlaLio.Client.Views.Shared
{
    public class NavLinksMobile : ComponentBase
    {
        [Inject]
        IMealplanService MealplanService { get; set; }

        public List<GtConfigSetting>? gtConfigSettings;
        public GtConfigSetting mealplanOptionsLink;
        public GtConfigSetting termsLink;
        public GtConfigSetting keyDatesLink;
        public GtConfigSetting diningLink;
        public GtConfigSetting helpLink;
        /// <summary>
        /// Stays false unless the service is available and reports an authenticated user, which is
        /// the only case that shows Mealplan Changes.
        /// </summary>
        public bool IsAuthenticated;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "role", "navigation");
            builder.AddAttribute(2, "aria-labelledby", "block-gt-main-menu-menu");
            builder.AddAttribute(3, "id", "block-gt-main-menu");
            builder.AddMarkupContent(4, "<h2 class=\"sr-only\" id=\"block-gt-main-menu-menu\">Main navigation</h2>\r\n    ");
            builder.OpenElement(5, "ul");
            builder.AddAttribute(6, "class", "nav navbar-nav");
            builder.AddAttribute(7, "role", "menuitem");
            builder.AddMarkupContent(8, "<li class=\"nav-link\" data-toggle=\"collapse\" data-target=\".navbar-collapse.show\"><a href=\"/marketplace\">Home</a></li>");
            if (IsAuthenticated)
            {
                builder.AddMarkupContent(9, "<li class=\"nav-link\" data-toggle=\"collapse\" data-target=\".navbar-collapse.show\"><a href=\"/marketplace/history\">Mealplan Changes</a></li>");
            }
            // Sequence numbers must be fixed per position in the code, so each optional link keeps
            // its own start (10, 20, 30, 40, 50) whether or not earlier links are rendered.
            if (mealplanOptionsLink != null)
            {
                // The label is fixed here; only this link ignores the setting's DisplayName.
                AddExternalLink(builder, 10, mealplanOptionsLink.Value, "Meal Plan Options");
            }
            if (termsLink != null)
            {
                AddExternalLink(builder, 20, termsLink.Value, termsLink.DisplayName);
            }
            if (keyDatesLink != null)
            {
                AddExternalLink(builder, 30, keyDatesLink.Value, keyDatesLink.DisplayName);
            }
            if (diningLink != null)
            {
                AddExternalLink(builder, 40, diningLink.Value, diningLink.DisplayName);
            }
            if (helpLink != null)
            {
                AddExternalLink(builder, 50, helpLink.Value, helpLink.DisplayName);
            }
            // Sequence 60 must stay above the last external-link block, which ends at 56.
            builder.AddMarkupContent(60, "<li class=\"nav-link\"><a href=\"/logout\">Logout</a></li>\r\n        ");
            // About takes sequence 61, directly after Logout, so it always closes the list.
            builder.AddMarkupContent(61, "<li class=\"nav-link\" data-toggle=\"collapse\" data-target=\".navbar-collapse.show\"><a href=\"/about\">About</a></li>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes one new-tab link item across sequence numbers sequence through sequence + 6. For
        /// sequence 50 that is li 50, class 51, a 52, href 53, target 54, text 55 and icon 56.
        /// </summary>
        private static void AddExternalLink(RenderTreeBuilder builder, int sequence, string href, string text)
        {
            builder.OpenElement(sequence, "li");
            builder.AddAttribute(sequence + 1, "class", "nav-link");
            builder.OpenElement(sequence + 2, "a");
            builder.AddAttribute(sequence + 3, "href", href);
            builder.AddAttribute(sequence + 4, "target", "_blank");
            // AddContent encodes the display text, while the trailing icon is inserted as raw
            // markup.
            builder.AddContent(sequence + 5, text);
            builder.AddMarkupContent(sequence + 6, " <i class=\"bi bi-box-arrow-up-right\"></i>");
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // If the service is unavailable, every link field stays null and IsAuthenticated stays
            // false, so the menu keeps only its fixed entries.
            if (await MealplanService.IsAvailable())
            {
                gtConfigSettings = await MealplanService.GetNavigationalLinksAsync();
                IsAuthenticated = await MealplanService.IsAuthenticatedAsync();
                // When several settings share a code, only the first is kept; a null settings list
                // makes every lookup null through the null-conditional operator.
                mealplanOptionsLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_MEALPLAN_OPTIONS"));
                termsLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_TERMS"));
                keyDatesLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_KEY_DATES"));
                diningLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_DINING"));
                helpLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_HELP"));
            }
        }
    }
}
