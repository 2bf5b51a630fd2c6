// Small replacement for the Rg.Plugins.Popup package (no registry serves it): only the members the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A content page shown as an overlay through PopupNavigation. While shown, its Parent is the
    /// application's main page, and its Navigation is the main page's, so a push from inside a
    /// popup lands on the main navigation stack.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public new INavigation Navigation => Application.Current?.MainPage?.Navigation ?? base.Navigation;
    }
}

namespace Rg.Plugins.Popup.Services
{
    /// <summary>The popup stack: the last page of PopupStack is the one on top.</summary>
    public static class PopupNavigation
    {
        static readonly List<PopupPage> Stack = new List<PopupPage>();

        /// <summary>Raised after every push or pop.</summary>
        public static event EventHandler PopupStackChanged;

        /// <summary>A snapshot of the shown popups, bottom first.</summary>
        public static IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (Stack) return Stack.ToArray(); }
        }

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (Stack)
                Stack.Add(page);
            page.Parent = Application.Current?.MainPage;
            page.SendAppearing();
            PopupStackChanged?.Invoke(null, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>Closes the top popup, if any.</summary>
        public static Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (Stack)
            {
                page = Stack.LastOrDefault();
                if (page == null)
                    return Task.CompletedTask;
                Stack.RemoveAt(Stack.Count - 1);
            }
            Hide(page);
            PopupStackChanged?.Invoke(null, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>Closes every popup, top first.</summary>
        public static Task PopAllAsync(bool animate = true)
        {
            PopupPage[] pages;
            lock (Stack)
            {
                pages = Stack.ToArray();
                Stack.Clear();
            }
            if (pages.Length == 0)
                return Task.CompletedTask;
            foreach (PopupPage page in pages.Reverse())
                Hide(page);
            PopupStackChanged?.Invoke(null, EventArgs.Empty);
            return Task.CompletedTask;
        }

        static void Hide(PopupPage page)
        {
            page.SendDisappearing();
            page.Parent = null;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class PopupExtensions
    {
        /// <summary>Closes every popup, whatever navigation it is called on.</summary>
        public static Task PopAllPopupAsync(this INavigation sender, bool animate = true) =>
            PopupNavigation.PopAllAsync(animate);
    }
}
