/*
 * Renders the app's root markup: a wrapper whose class follows the current theme, the current
 * notifications, a background video chosen by theme and by whether the current route is the
 * duplicates page, and the router that picks the page for each address. When initialized, the
 * component subscribes to theme, route and notification events and re-renders on each one. It
 * removes those handlers in Dispose. The theme and navigation services are injected per instance,
 * while notifications come through static members of NotificationService.
 */
using System;
using Microsoft.AspNetCore.Components;

namespace Jalveren {
    public class App : ComponentBase, IDisposable {
        [Inject]
        private ThemeService ThemeService { get; set; }

        [Inject]
        private NavigationService NavigationService { get; set; }

        /// <summary>
        /// Each integer passed to the builder is a fixed sequence number that the renderer uses to
        /// match output between renders, so each call site keeps its own constant value; the loop
        /// reuses 4 to 6 for every notification.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");

            // With Theme "dark" the wrapper gets class "theme-dark"; the same Theme value also
            // selects the video below.
            __builder.AddAttribute(1, "class", "theme-" + this.ThemeService.ThemeData.Theme);

            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "notifications");

            // Notifications render in collection order, each tagged with its type name; a Type
            // that prints as Error gives "notification notification-Error".
            foreach (var notification in NotificationService.Notifications) {
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class",
                    "notification notification-" + notification.Type.ToString());
                __builder.AddContent(6, notification.Text);
                __builder.CloseElement();
            }

            __builder.CloseElement();

            // Only "dark" and "light" produce a video; any other theme value renders no background
            // animation.
            if (this.ThemeService.ThemeData.Theme == "dark") {
                // The null check stops an unset DuplicatesPage from matching a null CurrentRoute;
                // when both are set and equal, the duplicates clip replaces the general one.
                if (this.NavigationService.DuplicatesPage != null
                    && this.NavigationService.CurrentRoute == this.NavigationService.DuplicatesPage) {
                    __builder.AddMarkupContent(7, 
                        "<video autoplay muted loop id=\"generalAnim\"><source src=\"/animations/duplicates-dark.mp4\" type=\"video/mp4\"></video>");
                }
                else {
                    __builder.AddMarkupContent(8, 
                        "<video autoplay muted loop id=\"generalAnim\"><source src=\"/animations/general-dark.mp4\" type=\"video/mp4\"></video>");
                }
            } else if (this.ThemeService.ThemeData.Theme == "light") {
                if (this.NavigationService.DuplicatesPage != null
                    && this.NavigationService.CurrentRoute == this.NavigationService.DuplicatesPage) {
                    __builder.AddMarkupContent(9, 
                        "<video autoplay muted loop id=\"generalAnim\"><source src=\"/animations/duplicates-light.mp4\" type=\"video/mp4\"></video>");
                }
                else {
                    __builder.AddMarkupContent(10, 
                        "<video autoplay muted loop id=\"generalAnim\"><source src=\"/animations/general-light.mp4\" type=\"video/mp4\"></video>");
                }
            }

            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "app");
            // The router looks for routable components in the assembly containing Program; a match
            // renders through RouteView with MainLayout, and anything else shows the not-found
            // message inside the same layout.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(13);
            __builder.AddAttribute(14, "AppAssembly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(typeof(
                    global::Jalveren.Program).Assembly));
            __builder.AddAttribute(15, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.RouteData>)((Microsoft.AspNetCore.Components.RouteData routeData) => (__builder2) => {
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.RouteView>(16);
                __builder2.AddAttribute(17, "RouteData", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(routeData));
                __builder2.AddAttribute(18, "DefaultLayout", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(typeof(
                        global::Jalveren.Shared.MainLayout)));
                __builder2.CloseComponent();
            }
            ));
            __builder.AddAttribute(19, "NotFound", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.LayoutView>(20);
                __builder2.AddAttribute(21, "Layout", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(typeof(
                    global::Jalveren.Shared.MainLayout)));
                __builder2.AddAttribute(22, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(23, "<p>Sorry, there\'s nothing at this address.</p>");
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();

            __builder.CloseElement();


            __builder.CloseElement();

        }

        /// <summary>
        /// Injected services are already set here; every handler added here must be removed in
        /// Dispose.
        /// </summary>
        protected override void OnInitialized() {
            this.ThemeService.OnChangeTheme += ThemeServiceOnOnChangeTheme;
            this.NavigationService.RouteChange += NavigationServiceOnRouteChange;
            NotificationService.OnUpdateNotifications += NotificationServiceOnUpdateNotifications;
        }

        /// <summary>
        /// The event may be raised outside the renderer's context, so the re-render is dispatched
        /// through InvokeAsync; the theme argument is ignored.
        /// </summary>
        private void ThemeServiceOnOnChangeTheme(string theme) {
            InvokeAsync(() => { StateHasChanged(); });
        }

        private void NavigationServiceOnRouteChange(string route) {
            InvokeAsync(() => { StateHasChanged(); });
        }

        private void NotificationServiceOnUpdateNotifications() {
            InvokeAsync(() => { StateHasChanged(); });
        }

        /// <summary>
        /// Removing the handlers matters most for the static notification event, which would
        /// otherwise keep this component reachable and keep calling StateHasChanged on it after
        /// disposal.
        /// </summary>
        void IDisposable.Dispose() {
            this.ThemeService.OnChangeTheme -= ThemeServiceOnOnChangeTheme;
            this.NavigationService.RouteChange -= this.NavigationServiceOnRouteChange;
            NotificationService.OnUpdateNotifications -= NotificationServiceOnUpdateNotifications;
        }
    }
}
