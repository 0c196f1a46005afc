/*
 * Carries the terms and their plans on sale to a change callback, with a WasInCache flag.
 */
using Models.API;

namespace EvlaLio.Client.Callbacks;

public class TermsWithMealplanChangedEventArgs : EventArgs
{
    public bool WasInCache { get; set; }
    public List<TermWithMealplan> termsWithMealplans { get; set; } = new();
}
