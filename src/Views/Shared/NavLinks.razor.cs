/*
 * Builds the main navigation menu as a list that always holds Home and Logout, plus external links
 * once settings arrive. OnInitializedAsync checks that the injected meal-plan service is
 * available. If it is, it fetches the link settings and the sign-in state, and picks five settings
 * by code into fields. BuildRenderTree reads those fields and hands each link that was found to
 * AddExternalLink, which uses its own block of sequence numbers.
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
    public class NavLinks : ComponentBase
    {
        [Inject]
        IMealplanService MealplanService { get; set; }

        public List<GtConfigSetting>? gtConfigSettings;
        /// <summary>
        /// Each link field stays null until initialization finds a setting with the matching code;
        /// a null field leaves that entry out of the menu.
        /// </summary>
        public GtConfigSetting mealplanOptionsLink;
        public GtConfigSetting termsLink;
        public GtConfigSetting keyDatesLink;
        public GtConfigSetting diningLink;
        public GtConfigSetting helpLink;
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
            // Blazor renders once while OnInitializedAsync is still awaiting, so the first render
            // shows only Home and Logout; the render after initialization adds this entry and the
            // external links.
            if (IsAuthenticated)
            {
                builder.AddMarkupContent(9, "<li class=\"nav-link\" data-toggle=\"collapse\" data-target=\".navbar-collapse.show\"><a href=\"/marketplace/history\">Mealplan Changes</a></li>");
            }
            if (mealplanOptionsLink != null)
            {
                // Uses a fixed label, while the other links show the setting's DisplayName.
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
            // The Bootstrap classes hide Logout below the small breakpoint.
            builder.AddMarkupContent(60, "<li class=\"nav-link d-none d-sm-block\"><a href=\"/logout\" class=\"is-active\">Logout</a></li>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one list item whose link opens in a new tab, using seven consecutive sequence
        /// numbers. For sequence 30 that is li 30, class 31, a 32, href 33, target 34, text 35 and
        /// icon 36, so callers space blocks ten apart.
        /// </summary>
        private static void AddExternalLink(RenderTreeBuilder builder, int sequence, string href, string text)
        {
            builder.OpenElement(sequence, "li");
            builder.AddAttribute(sequence + 1, "class", "nav-link");
            builder.OpenElement(sequence + 2, "a");
            builder.AddAttribute(sequence + 3, "href", href);
            builder.AddAttribute(sequence + 4, "target", "_blank");
            builder.AddContent(sequence + 5, text);
            builder.AddMarkupContent(sequence + 6, " <i class=\"bi bi-box-arrow-up-right\"></i>");
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // When the service is unavailable nothing is fetched and every field keeps its
            // default.
            if (await MealplanService.IsAvailable())
            {
                gtConfigSettings = await MealplanService.GetNavigationalLinksAsync();
                IsAuthenticated = await MealplanService.IsAuthenticatedAsync();
                // FirstOrDefault keeps the first setting with this code, so later duplicates are
                // ignored; a missing code or a null list leaves the field null.
                mealplanOptionsLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_MEALPLAN_OPTIONS"));
                termsLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_TERMS"));
                keyDatesLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_KEY_DATES"));
                diningLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_DINING"));
                helpLink = gtConfigSettings?.FirstOrDefault(c => c.Code.Equals("LINK_HELP"));
            }
        }
    }
}
