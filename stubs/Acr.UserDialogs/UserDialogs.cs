// Small replacement for the Acr.UserDialogs package (no registry serves it): only the members the app calls.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Gradient, Clear, None }

    /// <summary>A shown loading dialog: Dispose hides it; disposing twice is harmless.</summary>
    public interface IProgressDialog : IDisposable
    {
    }

    /// <summary>
    /// The dialogs, drawn by whoever sets UserDialogs.Instance (a platform, or a phone stand-in).
    /// Loading: shows a busy overlay until the returned dialog is disposed; calls nest and may be
    /// disposed in any order and from any thread. HideLoading: hides every loading dialog.
    /// ActionSheet: shows the options and runs the chosen one's Action (Cancel's too; a null Action
    /// just closes). DatePrompt: shows a date picker at SelectedDate and calls OnAction once.
    /// </summary>
    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        void HideLoading();

        IDisposable ActionSheet(ActionSheetConfig config);

        IDisposable DatePrompt(DatePromptConfig config);
    }

    public static class UserDialogs
    {
        static IUserDialogs _instance = new NoUserDialogs();

        /// <summary>Never null: without a platform, dialogs are not shown and never answered.</summary>
        public static IUserDialogs Instance
        {
            get => _instance;
            set => _instance = value ?? new NoUserDialogs();
        }

        sealed class NoUserDialogs : IUserDialogs, IProgressDialog
        {
            public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null) => this;

            public void HideLoading()
            {
            }

            public IDisposable ActionSheet(ActionSheetConfig config) => this;

            public IDisposable DatePrompt(DatePromptConfig config) => this;

            public void Dispose()
            {
            }
        }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string itemIcon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = itemIcon;
        }

        public string Text { get; set; }

        public Action Action { get; set; }

        public string ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        public ActionSheetOption Cancel { get; set; }

        /// <summary>A presentation hint.</summary>
        public bool UseBottomSheet { get; set; }

        public ActionSheetConfig SetUseBottomSheet(bool useBottomSheet)
        {
            UseBottomSheet = useBottomSheet;
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, string itemIcon = null)
        {
            Options.Add(new ActionSheetOption(text, action, itemIcon));
            return this;
        }
    }

    public class DatePromptConfig
    {
        public string Title { get; set; }

        public string OkText { get; set; }

        public string CancelText { get; set; }

        public DateTime? SelectedDate { get; set; }

        public Action<DatePromptResult> OnAction { get; set; }
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }

        public DateTime SelectedDate { get; }
    }
}
