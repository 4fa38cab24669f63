/*
 * Shows the dialog_layout view as an Android dialog sized to 80 percent of the screen width. Its
 * yes button is wired either to a listener passed to the constructor or to the OKBtnClickListener
 * event, which then always reports true.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using Android.Graphics;

namespace EarPhone.Droid
{
    public class MyDialog : Dialog
    {
        public Context context { get; private set; }


        public event EventHandler<bool> OKBtnClickListener;

        View.IOnClickListener onclickListener;

        public MyDialog(Context context) : base(context)
        {
            this.context = context;
        }

        public MyDialog(Context context, View.IOnClickListener onclickListener) : base(context)
        {
            this.context = context;
            this.onclickListener = onclickListener;
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.dialog_layout);
            Window dialogWindow = this.Window;
            // The context must be an Activity; with any other context the cast yields null and the
            // WindowManager lookup throws.
            Activity activity = context as Activity;
            IWindowManager windowManager = activity.WindowManager;
            Display display = windowManager.DefaultDisplay;
            WindowManagerLayoutParams layoutParams = dialogWindow.Attributes;
            // For example, a 1080-pixel-wide display gives a dialog 864 pixels wide.
            layoutParams.Width = (int)(display.Width * 0.8);

            Button btnOK = FindViewById<Button>(Resource.Id.yesBtn);
            if (btnOK != null)
            {
                // A listener given to the constructor takes the click; otherwise the current
                // handlers are captured here, so subscribe to OKBtnClickListener before the
                // dialog is first shown.
                btnOK.SetOnClickListener(onclickListener ?? new MyOnclickListener(OKBtnClickListener));
            }
            // The changed width only takes effect once the attributes are assigned back to the
            // window.
            dialogWindow.Attributes = layoutParams;
            base.OnCreate(savedInstanceState);
        }


        class MyOnclickListener : Java.Lang.Object, View.IOnClickListener
        {
            EventHandler<bool> OKBtnClickListener;
            public MyOnclickListener(EventHandler<bool> e)
            {
                OKBtnClickListener = e;
            }
            public void OnClick(View v)
            {
                // Only clicks are reported, so the handler always receives true.
                OKBtnClickListener?.Invoke(this, true);
            }
        }
    }
}
