/*
 * Holds the input fields of a message box. Each MessageBoxInputItem pairs a title with editable
 * text, and MessageBoxInputData groups a text item with a numeric item.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Livet.Commands;
using Livet.Messaging;
using Livet;
using Microsoft.Win32;
using JALDETIX.Win.Common;
using System.Windows.Controls;

namespace RadarTypeLiquidLevelGauge.Models.MessageBox
{
	/// <summary>
	/// メッセージボックスの入力情報
	/// </summary>
	public class MessageBoxInputItem : NotificationObject
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="title"></param>
		/// <param name="value"></param>
		public MessageBoxInputItem( string title, string value )
		{
			Title = title;
			Value = value;
			// A titled item takes the initial focus; an untitled one does not.
			if ( !string.IsNullOrEmpty( Title ) )
			{
				ValueFocused = true;
			}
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
				if ( !string.IsNullOrEmpty( Title ) )
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 値
		/// </summary>
		private string _value;

		/// <summary>
		/// 値
		/// </summary>
		public string Value
		{
			get { return _value; }
			set
			{
				// PropertyChanged is raised only when the text actually changes. The constructor's
				// assignment also goes through this setter.
				if ( _value != value )
				{
					_value = value;
					RaisePropertyChanged( nameof( Value ) );
				}
			}
		}

		/// <summary>
		/// 値表示切替
		/// </summary>
		public Visibility ValueVisibility
		{
			get
			{
				// The input's visibility follows the title, not the value, so an untitled item
				// hides its input even when it holds text.
				if ( !string.IsNullOrEmpty( Title ) )
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 最初にフォーカスされるか
		/// </summary>
		public bool ValueFocused { get; }
	}


	public class MessageBoxInputData
	{
		public MessageBoxInputData()
		{
			// Both items are untitled, so both title and input are hidden for each of them.
			String = new MessageBoxInputItem( null, null );
			Numeric = new MessageBoxInputItem( null, null );
		}

		public MessageBoxInputData( string title, int? numeric )
		{
			String = new MessageBoxInputItem( null, null );
			// The number is shown as plain text; for example, 42 becomes "42" and null becomes an
			// empty string. The String item stays untitled and hidden.
			Numeric = new MessageBoxInputItem( title, (numeric.HasValue ? string.Format( "{0}", numeric.Value ) : string.Empty ) );
		}


		public MessageBoxInputItem String { get; }

		public MessageBoxInputItem Numeric { get; }
	}
}
