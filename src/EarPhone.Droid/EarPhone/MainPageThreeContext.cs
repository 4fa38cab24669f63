/*
 * Two state holders for the third page. CustomStyleBall is a plain set of fields: shared radii and
 * lengths in pixels, plus position and shape values for each ball. MainPageThreeContext is the
 * page's binding context and raises PropertyChanged for its titles, mode list and visibility
 * flags. Setting IsShowSystemMode also sets IsShowCustomizeMode to the opposite, and a language
 * change re-raises the three localized text properties.
 */
using Acr.UserDialogs;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Net.Galvonix.UI;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace EarPhone
{
    public class CustomStyleBall
    {
        /// <summary>
        /// These statics are converted from dp once, the first time the class is used; a later
        /// density change does not update them.
        /// </summary>
        public static float connectPointRadius = DensityUtils.dp2px(2);//连接点的半径
        public static float controlSmallCircleRadius = DensityUtils.dp2px(4);
        public static float controlLineLength = DensityUtils.dp2px(50);//控制小圆到触碰点的距离（此距离可自由调节）
        public static float bigCircleMinRadius = DensityUtils.dp2px(30);//大圆的最小半径
        public static float connectingLineLength = DensityUtils.dp2px(24);//的连接线长度,表示从大圆到控制小圆最小距离（始终保持此距离）
        public float topY = -1f;                        //当前球的最高点
        /// <summary>
        /// Taken as the reciprocal when each ball is created, so a zoomRateQ of 2 gives 0.5.
        /// </summary>
        public float q = 1f / MainPageThree.zoomRateQ;							//真实的缩放率
        public float ratioQ;							//对应的Progress[0-30]
        public float BitmapPointX;						//当前小球屏幕坐标中心点X
        public float BitmapPointY;						//当前小球屏幕坐标中心点Y
        public bool isCanMove;							//当滑动dot在图内时，才为true
        public float leftUpXBitmap;						//小球在图像中的CirPoint 图像的坐上角代表的x，用来定位小球图像，非小球中心，CirPoint作为画布的坐上角
        public float leftUpYBitmap;						//小球在图像中的CirPoint 图像的坐上角代表的Y，用来定位小球图像，非小球中心，CirPoint作为画布的坐上角
        public float rightDownXBitmap;
        public float rightDownYBitmap;
        public float BitmapWidth;                       //小球的宽（竖径）
        public float BitmapHeight;                       //小球的高（横径）
        public float startMaxY;							//滑动小球起始Y最高点参照坐标
        public float translationX; //当前球的位移系数，表达小球左右位置
        public bool isCanExpandRight; //判断是否可以右移
        public bool isCanExpandLeft; //判断是否可以左移

					//下面是3种常见形态小球的绘制数据
        //小球球比较圆，X方向和y方向都放大（大圆 小圆 小圆 横向切线）
        public float bigCircleX;
        public float bigCircleY;
        public float bigCircleRadius;
        public float leftSmallCircleX;
        public float leftSmallCircleY;
        public float rightSmallCircleX;
        public float rightSmallCircleY;
        public float distanceFromTouch;//小球距离touch secondXY 的位置距离
        public bool isFocus;
        public bool isInited;
    }
    public class MainPageThreeContext:INotifyPropertyChanged
	{
		private bool isShowCustomizeMode;
		private bool isShowAuditoryTestEntry;
		private bool isShowSystemMode = true;
		/// <summary>
		/// The stored value is a key passed to AppResources.GetString; the ModeTitle getter returns
		/// the looked-up text, not this field.
		/// </summary>
		private string modeTitle= "乡村";
		private ObservableCollection<string> modes = new ObservableCollection<string>();
		public MainPageThreeContext()
		{
			MessagingCenter.Subscribe<SettingPage>(this, SettingPage.LanguageChanged, (sender) =>
			{
				OnPropertyChanged(nameof(PageThreeTitle));
				OnPropertyChanged(nameof(ModeTitle));
				OnPropertyChanged(nameof(EqReset));
			});
		}
		/// <summary>
		/// Both titles are read from AppResources on every get, so raising PropertyChanged is
		/// enough to show the new language.
		/// </summary>
		public string EqReset { get { return AppResources.EqReset; } }
		public string PageThreeTitle { get { return AppResources.PageThreeTitle; } }

		public string ModeTitle
		{
			get
			{
				return AppResources.GetString(modeTitle);
			}
			set
			{
				// Compares raw keys, so setting the key already stored raises nothing.
				if (modeTitle != value)
				{
					modeTitle = value;
					OnPropertyChanged(nameof(ModeTitle));
				}
			}
		}
		public ObservableCollection<string> Modes
		{
			get
			{
				return modes;
			}
			set
			{
				// Replacing the collection raises Modes; items added to the existing collection
				// are announced by ObservableCollection itself.
				if(modes != value)
				{
					modes = value;
					OnPropertyChanged(nameof(Modes));
				}

			}
		}
		public bool IsShowSystemMode
		{
			get
			{
				return isShowSystemMode;
			}
			set
			{
				if (isShowSystemMode != value)
				{
					isShowSystemMode = value;
					OnPropertyChanged(nameof(IsShowSystemMode));
				}
				// Runs even when the value did not change, so IsShowCustomizeMode is forced to the
				// opposite every time. The link works one way only: setting IsShowCustomizeMode
				// alone leaves IsShowSystemMode as it is.
				if (isShowSystemMode)
				{
					IsShowCustomizeMode = false;
				}
				else
					IsShowCustomizeMode = true;
			}
		}

		public bool IsShowCustomizeMode
		{
			get
			{
				return isShowCustomizeMode;
			}
			set
			{
				if(isShowCustomizeMode != value)
				{
					isShowCustomizeMode = value;
					// CallerMemberName fills in "IsShowCustomizeMode" here.
					OnPropertyChanged();
				}
			}
		}

		public bool ShowAuditoryTestEntry
		{
			get {
				return isShowAuditoryTestEntry;
			}
			set {
				if(isShowAuditoryTestEntry != value)
				{
					isShowAuditoryTestEntry = value;
					OnPropertyChanged(nameof(ShowAuditoryTestEntry));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Copying to a local first means a handler removed between the null check and the call
			// cannot lead to a call on null.
			var changed = PropertyChanged;
			if (changed == null)
				return;

			changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
