// Stand-in for Acr.UserDialogs (Android): alerts, confirms, loading and toasts shown on the phone stand-in's screen;
// the user answers at the console and the awaiting task completes with the answer.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;

namespace Acr.UserDialogs
{
    public enum MaskType { None, Clear, Black, Gradient }
    public enum ToastPosition { Bottom, Top }

    public class ConfirmConfig
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public class ToastConfig
    {
        public string Message { get; set; }
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
        public ToastConfig(string message) { Message = message; }
    }

    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IDisposable Toast(ToastConfig cfg);
    }

    public static class UserDialogs
    {
        static IUserDialogs instance;
        public static IUserDialogs Instance
        {
            get => instance ?? throw new ArgumentException("[Acr.UserDialogs] In android, you must call UserDialogs.Init(Activity) from your first activity");
            set => instance = value;
        }

        public static void Init(Android.App.Activity activity) => instance = new PhoneDialogs();

        sealed class PhoneDialogs : IUserDialogs
        {
            static Screen Screen => Phone.Current.Screen;

            /// <summary>
            /// The cancellation token is ignored in this stub, so the dialog stays until it is
            /// answered, unlike Acr.UserDialogs, which dismisses it when the token is cancelled.
            /// </summary>
            public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
                Ask(title, message, okText ?? "Ok", null);

            public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
                Ask(title, message, okText ?? "Ok", cancelText ?? "Cancel");

            public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null) =>
                Ask(config.Title, config.Message, config.OkText, config.CancelText);

            static Task<bool> Ask(string title, string message, string ok, string cancel)
            {
                var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                var buttons = cancel == null
                    ? new (string, bool?, Action)[] { (ok, true, () => answer.TrySetResult(true)) }
                    : new (string, bool?, Action)[] { (cancel, false, () => answer.TrySetResult(false)), (ok, true, () => answer.TrySetResult(true)) };
                Screen.Show(new Dialog(Phone.Current.TopAppActivity, title, message, false, buttons));
                return answer.Task;
            }

            /// <summary>
            /// The mask type is ignored in this stub.
            /// </summary>
            public void ShowLoading(string title = null, MaskType? maskType = null) => Screen.ShowLoading(title);
            public void HideLoading() => Screen.HideLoading();

            public IDisposable Toast(ToastConfig cfg)
            {
                Screen.ShowToast(cfg.Message, cfg.Duration, cfg.Position == ToastPosition.Top);
                // Disposing the returned object does nothing here, whereas in Acr.UserDialogs it
                // dismisses the toast.
                return new Disposable();
            }

            sealed class Disposable : IDisposable { public void Dispose() { } }
        }
    }
}
