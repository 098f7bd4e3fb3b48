/*
 * Backs one labelled combo box in a message box. It holds a fixed list of long-keyed choices and a
 * selected value that raises change notification. It also exposes visibility flags derived from
 * the title and from the list.
 */
using System.Windows;
using System.Windows.Media;
using Livet.Commands;
using Livet.Messaging;
using Livet;
using Microsoft.Win32;
using JALDETIX.Win.Common;
using System.Windows.Controls;
using WpfCommon.Models;
using System.Collections.ObjectModel;

namespace RadarTypeLiquidLevelGauge.Models.MessageBox
{
	/// <summary>
	/// メッセージボックスのコンボボックス情報
	/// </summary>
	public class MessageBoxComboBoxItem : NotificationObject
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="selectItems"></param>
		/// <param name="title"></param>
		/// <param name="value"></param>
		public MessageBoxComboBoxItem( ComboBoxItemModel<long>[] selectItems, string title, long? value )
		{
			// A null selectItems yields an empty collection, so ValueCollection is never null.
			ValueCollection = CreateValueCollection( selectItems );
			Title = title;
			// Without an initial value, the selection stays at its default of 0, even if no entry
			// carries that value.
			if ( value != null )
			{
				SelectedValue = value.Value;
			}
		}

		/// <summary>
		/// ValueCollectionを生成
		/// </summary>
		/// <returns></returns>
		private static ObservableCollection<ComboBoxItemModel<long>> CreateValueCollection( ComboBoxItemModel<long>[] selectItems )
		{
			return ( null != selectItems
				? new ObservableCollection<ComboBoxItemModel<long>>( selectItems )
				: new ObservableCollection<ComboBoxItemModel<long>>() );
		}

		/// <summary>
		/// 値のフォアグラウンド色
		/// </summary>
		public Brush ValueForeground { get; } = Brushes.Black;

		/// <summary>
		/// 値の最小幅
		/// </summary>
		public int ValueMinimumWidth { get; } = 100;

		/// <summary>
		/// タイトル
		/// </summary>
		public string Title { get; }

		/// <summary>
		/// タイトル表示切替
		/// </summary>
		public Visibility TitleVisibility
		{
			get
			{
				// Null and empty titles both hide the title.
				if ( !string.IsNullOrEmpty( Title ) )
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}
		/// <summary>
		/// 選択情報
		/// </summary>
		public ObservableCollection<ComboBoxItemModel<long>> ValueCollection { get; }

		/// <summary>
		/// 選択値
		/// </summary>
		private long _selectedValue = 0;

		/// <summary>
		/// コンボボックスの選択値
		/// </summary>
		public long SelectedValue
		{
			get
			{
				return _selectedValue;
			}
			set
			{
				// Notification is raised only on an actual change, so setting the same value again
				// raises no PropertyChanged.
				if ( _selectedValue == value )
				{
					return;
				}

				_selectedValue = value;
				RaisePropertyChanged( nameof( SelectedValue ) );
			}
		}

		/// <summary>
		/// 値表示切替
		/// </summary>
		public Visibility ValueVisibility
		{
			get
			{
				// The constructor always assigns a non-null collection, so this returns Visible
				// for every instance.
				if ( ValueCollection == null )
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}


		/// <summary>
		/// 最初にフォーカスされるか
		/// </summary>
		public bool ValueFocused { get; }
	}

}
