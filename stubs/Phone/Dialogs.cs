// Stands in for the phone platform (Android/iOS can't be had here): no renderer, no window.
// The phone's dialogs: the alerts, action sheets and prompts that pages send through
// MessagingCenter (as a platform subscribes to them), and UserDialogs.Instance (loading, action
// sheet, date prompt). Each open dialog is a line on the screen; `choose TEXT` answers the top one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone;

sealed class Dialog : IDisposable
{
    public string Kind, Title, Message;
    public string[] Buttons;

    /// <summary>The answer for the chosen text, or null when the text is no answer.</summary>
    public Func<string, Action> Match;

    /// <summary>The back button's answer.</summary>
    public Action Dismiss;

    public void Dispose() => Dialogs.Close(this);

    public override string ToString() =>
        $"-- {Kind} {Ui.Q(Title)}{(string.IsNullOrEmpty(Message) ? "" : ": " + Message.Replace("\n", " / "))} [{string.Join(" | ", Buttons)}]";
}

static class Dialogs
{
    static readonly object Gate = new object();
    static readonly List<Dialog> Open = new List<Dialog>();
    static readonly List<Loading> Loadings = new List<Loading>();
    static readonly object Subscriber = new object();

    internal static bool Is(string text, string button) => button != null && string.Equals(text.Trim(), button.Trim(), StringComparison.OrdinalIgnoreCase);

    static string[] Names(params string[] buttons) => buttons.Where(b => b != null).ToArray();

    internal static void Subscribe()
    {
        MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, a) => Add(new Dialog
        {
            Kind = "alert", Title = a.Title, Message = a.Message, Buttons = Names(a.Accept, a.Cancel),
            Match = t => Is(t, a.Accept) ? () => a.SetResult(true) : Is(t, a.Cancel) ? () => a.SetResult(false) : (Action)null,
            Dismiss = () => a.SetResult(false),
        }));
        MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, a) =>
        {
            string[] buttons = Names(a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).ToArray());
            Add(new Dialog
            {
                Kind = "action sheet", Title = a.Title, Buttons = buttons,
                Match = t => buttons.FirstOrDefault(b => Is(t, b)) is string b ? () => a.SetResult(b) : (Action)null,
                Dismiss = () => a.SetResult(a.Cancel),
            });
        });
        MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, a) => Add(new Dialog
        {
            Kind = "prompt", Title = a.Title, Buttons = Names(a.Accept, a.Cancel),
            Message = a.Message + (string.IsNullOrEmpty(a.Placeholder) ? "" : $" ({a.Placeholder})") + " (choose the text)",
            Match = t => Is(t, a.Cancel) ? () => a.SetResult(null)
                : Is(t, a.Accept) ? () => a.SetResult(a.InitialValue ?? "")
                : () => a.SetResult(a.MaxLength > 0 && t.Length > a.MaxLength ? t.Substring(0, a.MaxLength) : t),
            Dismiss = () => a.SetResult(null),
        }));
    }

    internal static Dialog Add(Dialog dialog)
    {
        lock (Gate)
            Open.Add(dialog);
        return dialog;
    }

    internal static void Close(Dialog dialog)
    {
        lock (Gate)
            Open.Remove(dialog);
    }

    internal static Dialog Top()
    {
        lock (Gate)
            return Open.LastOrDefault();
    }

    internal static bool IsLoading
    {
        get { lock (Gate) return Loadings.Count > 0; }
    }

    internal static void Reset()
    {
        lock (Gate)
        {
            Open.Clear();
            Loadings.Clear();
        }
    }

    /// <summary>`choose TEXT`: answers the top dialog; null when done, else one line saying why not.</summary>
    internal static string Choose(string text)
    {
        Dialog dialog = Top();
        if (dialog == null)
            return "no dialog is open";
        Action answer = dialog.Match(text);
        if (answer == null)
            return $"no choice \"{text}\" in the {dialog.Kind}: {string.Join(" | ", dialog.Buttons)}";
        Close(dialog);
        answer();
        return null;
    }

    internal static IEnumerable<string> Lines()
    {
        lock (Gate)
            return Loadings.Select(l => "-- loading " + Ui.Q(l.Title)).Concat(Open.Select(d => d.ToString())).ToList();
    }

    sealed class Loading : IProgressDialog
    {
        public string Title;

        public void Dispose()
        {
            lock (Gate)
                Loadings.Remove(this);
        }
    }

    /// <summary>UserDialogs.Instance of the phone.</summary>
    internal sealed class PhoneUserDialogs : IUserDialogs
    {
        /// <summary>
        /// This stub ignores onCancel, cancelText and maskType, so a loading never offers a cancel
        /// button, unlike Acr.UserDialogs, where an onCancel adds one that calls it.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var loading = new Loading { Title = title ?? "" };
            if (show)
                lock (Gate)
                    Loadings.Add(loading);
            return loading;
        }

        public void HideLoading()
        {
            lock (Gate)
                Loadings.Clear();
        }

        /// <summary>
        /// This stub leaves out the config's Title, Message and Destructive option: the sheet shows
        /// an empty title and only the options plus Cancel, unlike Acr.UserDialogs, which shows the
        /// title and a destructive button.
        /// </summary>
        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            List<ActionSheetOption> options = config.Options.Concat(config.Cancel != null ? new[] { config.Cancel } : new ActionSheetOption[0]).ToList();
            return Add(new Dialog
            {
                Kind = "action sheet", Title = "", Buttons = options.Select(o => o.Text).ToArray(),
                Match = t => options.FirstOrDefault(o => Is(t, o.Text)) is ActionSheetOption o ? () => o.Action?.Invoke() : (Action)null,
                Dismiss = () => config.Cancel?.Action?.Invoke(),
            });
        }

        /// <summary>
        /// This stub does not check the config's MinimumDate and MaximumDate: any date that parses
        /// is accepted and passed to OnAction, unlike a real date picker, which keeps the choice
        /// within them.
        /// </summary>
        public IDisposable DatePrompt(DatePromptConfig config)
        {
            DateTime selected = (config.SelectedDate ?? DateTime.Today).Date;
            string ok = config.OkText ?? "OK", cancel = config.CancelText ?? "Cancel";
            return Add(new Dialog
            {
                Kind = "date prompt", Title = config.Title, Buttons = new[] { ok, cancel },
                Message = selected.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " (choose a date)",
                Match = t =>
                {
                    if (Is(t, ok))
                        return () => config.OnAction?.Invoke(new DatePromptResult(true, selected));
                    if (Is(t, cancel))
                        return () => config.OnAction?.Invoke(new DatePromptResult(false, selected));
                    if (DateTime.TryParseExact(t.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                        || DateTime.TryParse(t, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                        return () => config.OnAction?.Invoke(new DatePromptResult(true, date.Date));
                    return null;
                },
                Dismiss = () => config.OnAction?.Invoke(new DatePromptResult(false, selected)),
            });
        }
    }
}
