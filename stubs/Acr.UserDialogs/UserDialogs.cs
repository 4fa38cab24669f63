// Stand-in for Acr.UserDialogs (a package not served here): confirms, toasts and the loading
// overlay are shown on the stand-in phone's screen, and the user answers the confirms there.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Confirm(ConfirmConfig config);
        IDisposable Toast(ToastConfig cfg);
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; private set; }

        /// <summary>
        /// The activity is ignored in this stub, while the library keeps it to host its dialogs.
        /// </summary>
        public static void Init(Android.App.Activity activity)
        {
            Instance = new ScreenDialogs();
        }

        class ScreenDialogs : IUserDialogs
        {
            public IDisposable Confirm(ConfirmConfig config)
            {
                var answers = string.IsNullOrEmpty(config.CancelText) ? new[] { "yes" } : new[] { "yes", "no" };
                var buttons = "[yes: " + config.OkText + (answers.Length > 1 ? ", no: " + config.CancelText : "") + "]";
                StandIn.Phone.Ask((config.Title == null ? "" : config.Title + ": ") + config.Message + " " + buttons, answers, a => config.OnAction?.Invoke(a == "yes"));
                // Returns null, where the library returns an IDisposable that dismisses the
                // dialog; calling Dispose on this result throws.
                return null;
            }

            public IDisposable Toast(ToastConfig cfg)
            {
                StandIn.Phone.Print("[toast] " + cfg.Message.Trim());
                // Also null here, unlike the library's disposable toast.
                return null;
            }

            public void ShowLoading(string title = null)
            {
                StandIn.Phone.Print("[loading] " + title);
            }

            public void HideLoading()
            {
                StandIn.Phone.Print("[loading hidden]");
            }
        }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }

        public ConfirmConfig UseYesNo()
        {
            OkText = "Yes";
            CancelText = "No";
            return this;
        }

        public ConfirmConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ConfirmConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public ConfirmConfig SetOkText(string text)
        {
            OkText = text;
            return this;
        }

        public ConfirmConfig SetCancelText(string text)
        {
            CancelText = text;
            return this;
        }

        public ConfirmConfig SetAction(Action<bool> action)
        {
            OnAction = action;
            return this;
        }
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public TimeSpan Duration { get; set; }
        public System.Drawing.Color? MessageTextColor { get; set; }
        public System.Drawing.Color? BackgroundColor { get; set; }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetMessageTextColor(System.Drawing.Color color)
        {
            MessageTextColor = color;
            return this;
        }

        public ToastConfig SetBackgroundColor(System.Drawing.Color color)
        {
            BackgroundColor = color;
            return this;
        }
    }
}
