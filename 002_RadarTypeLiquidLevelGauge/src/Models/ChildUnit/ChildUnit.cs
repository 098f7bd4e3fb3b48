/*
 * Holds one child unit's setting and latest readings, and derives its status from three things:
 * the parent unit's communication result, the unit's own reply flag, and the setting's four
 * remaining-rate thresholds. That status then picks one of the setting's background brushes. The
 * setters raise no notifications, so callers write the readings and then call RaisePropertyChanged
 * to push them to bound views.
 */
using System;
using System.Windows.Media;
using System.Text;

using Livet;

using RadarTypeLiquidLevelGauge.Models.ChildUnitSetting;

namespace RadarTypeLiquidLevelGauge.Models.ChildUnit
{
	/// <summary>
	/// 子機。
	/// </summary>
	public class ChildUnit : NotificationObject
	{
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="setting">子機設定。</param>
		/// <param name="isParentCommunicationSuccessful">親機の通信結果。</param>
		public ChildUnit(ChildUnitSetting.ChildUnitSetting setting, Func<bool?> isParentCommunicationSuccessful)
		{
			Setting = setting;
			IsParentCommunicationSuccessful = isParentCommunicationSuccessful;
		}

		/// <summary>
		/// 子機設定。
		/// </summary>
		public ChildUnitSetting.ChildUnitSetting Setting { get; }

		/// <summary>
		/// 残量率。
		/// </summary>
		public int RemainingRate { get; set; }

		/// <summary>
		/// 最終受信日時。
		/// </summary>
		public DateTime? LastReceiveDate { get; set; }

		/// <summary>
		/// 通信失敗回数
		/// </summary>
		public int CommunicationFailedCount { get; set; }

		/// <summary>
		/// 通信成功したか(親機からの返答があったか)。
		/// </summary>
		public bool IsCommunicationSuccessful { get; set; }

		/// <summary>
		/// 親機の通信結果。
		/// </summary>
		private Func<bool?> IsParentCommunicationSuccessful { get; }

		/// <summary>
		/// 子機状態。
		/// </summary>
		public ChildStatus ChildStatus
		{
			get
			{
				// Only an explicit false from the parent callback forces failure here; a null
				// result falls through to this unit's own reply flag.
				if (IsParentCommunicationSuccessful() == false)
				{
					return ChildStatus.FailedToCommunication;
				}

				if (!IsCommunicationSuccessful)
				{
					return ChildStatus.FailedToCommunication;
				}
				// Thresholds are tested from Full downward with strict less-than, and the first
				// match wins. With a Full threshold of 90, a rate of 90 is not Full and is next
				// tested against the High threshold.
				if (Setting.RemainingFullThreshold < RemainingRate)
				{
					return ChildStatus.Full;
				}
				if (Setting.RemainingHighThreshold < RemainingRate)
				{
					return ChildStatus.High;
				}
				if (Setting.RemainingMediumThreshold < RemainingRate)
				{
					return ChildStatus.Medium;
				}
				if (Setting.RemainingLowThreshold < RemainingRate)
				{
					return ChildStatus.Low;
				}
				// A rate at or below the Low threshold ends here, including 0 or a negative value.
				return ChildStatus.Critical;
			}
		}

		/// <summary>
		/// 子機状態による背景色。
		/// </summary>
		public Brush Background => ChildStatus.GetBackground(Setting);

		/// <summary>
		/// 文字列化。
		/// </summary>
		/// <returns>文字列化した内容。</returns>
		public override string ToString()
		{
			StringBuilder ret = new StringBuilder();
			ret.Append($"Setting:{Setting}");
			ret.Append($",RemainingRate:{RemainingRate}");
			// A null LastReceiveDate formats as empty text.
			ret.Append($",LastReceiveDate:{LastReceiveDate:yyyy/MM/dd HH:mm:ss}");
			ret.Append($",CommunicationFailedCount:{CommunicationFailedCount}");
			ret.Append($",IsCommunicationSuccessful:{IsCommunicationSuccessful}");
			ret.Append($",ChildStatus:{ChildStatus}");
			return ret.ToString();
		}

		/// <summary>
		/// このクラスに含まれるプロパティを強制的に更新する。
		/// </summary>
		public void RaisePropertyChanged()
		{
			// ChildStatus and Background are computed and have no setter, so this method is the
			// only place their change notices are raised after the readings change. The first five
			// names are raised as plain strings because they are not members of this class.
			RaisePropertyChanged("MachineNo");
			RaisePropertyChanged("UnitId");
			RaisePropertyChanged("Comment");
			RaisePropertyChanged("Visible");
			RaisePropertyChanged("Comment2");
			RaisePropertyChanged(nameof(RemainingRate));
			RaisePropertyChanged(nameof(LastReceiveDate));
			RaisePropertyChanged(nameof(CommunicationFailedCount));
			RaisePropertyChanged(nameof(IsCommunicationSuccessful));
			RaisePropertyChanged(nameof(ChildStatus));
			RaisePropertyChanged(nameof(Background));
		}
	}

	/// <summary>
	/// Maps each status to the matching brush held in the child unit setting.
	/// </summary>
	internal static class ChildStatusExtensions
	{
		/// <summary>
		/// 子機状態と子機設定から背景色を取得する。
		/// </summary>
		/// <param name="childStatus">子機状態。</param>
		/// <param name="setting">子機設定。</param>
		/// <returns>取得した背景色。</returns>
		public static Brush GetBackground(this ChildStatus childStatus, ChildUnitSetting.ChildUnitSetting setting)
		{
			switch (childStatus)
			{
				case ChildStatus.Full:
					return setting.BackgroundFull;
				case ChildStatus.High:
					return setting.BackgroundHigh;
				case ChildStatus.Medium:
					return setting.BackgroundMedium;
				case ChildStatus.Low:
					return setting.BackgroundLow;
				case ChildStatus.Critical:
					return setting.BackgroundCritical;
				// FailedToCommunication and any status value not listed above use the
				// failed-communication brush.
				default:
					return setting.BackgroundFailedCommunication;
			}
		}
	}
}
