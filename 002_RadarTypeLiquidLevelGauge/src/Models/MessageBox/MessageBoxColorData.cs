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
	/// メッセージボックスの色情報
	/// </summary>
	public class MessageBoxColorItems : NotificationObject
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="title"></param>
		/// <param name="values"></param>
		public MessageBoxColorItems( string title, MessageBoxColorItem[] values )
		{
			Title = title;
			Items = values;
		}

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
				// An empty or null title hides the title row instead of showing a blank label.
				if ( !string.IsNullOrEmpty( Title ) )
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 複数設定項目
		/// </summary>
		public MessageBoxColorItem[] Items { get; }
	}

	/// <summary>
	/// メッセージボックスの色情報
	/// </summary>
	public class MessageBoxColorItem : NotificationObject
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="title"></param>
		/// <param name="color"></param>
		public MessageBoxColorItem( string title, Brush color )
		{
			Title = title;
			Color = color;
		}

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
		/// 色選択フィールド
		/// </summary>
		private Brush _color;

		/// <summary>
		/// 色
		/// </summary>
		public Brush Color
		{
			get { return _color; }
			set
			{
				// Compares brush references, so assigning an equal but distinct brush still
				// notifies.
				if ( _color != value )
				{
					_color = value;

					RaisePropertyChanged( nameof( Color ) );
				}
			}
		}

		#region カラーボタン

		/// <summary>
		/// カラーボタン用コマンド
		/// </summary>
		private ViewModelCommand _buttonCommand;

		/// <summary>
		/// カラーボタン用コマンド
		/// </summary>
		public ViewModelCommand ButtonCommand
		{
			get
			{
				if ( _buttonCommand == null )
				{
					// Created lazily on first binding access and then reused for the life of the
					// item.
					_buttonCommand = new ViewModelCommand( Button );
				}

				return _buttonCommand;
			}
		}

		/// <summary>
		/// カラーボタン
		/// </summary>
		public void Button()
		{
			using ( var dlg = new System.Windows.Forms.ColorDialog() )
			{
				if ( dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					// 色情報を更新
					var drawingColor = dlg.Color;
					// System.Drawing color channels are copied one by one into a WPF color,
					// keeping alpha; the dialog result is never applied on Cancel.
					var color = System.Windows.Media.Color.FromArgb( drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B );
					// A new brush is assigned rather than mutating the old one, so the setter sees
					// a different reference and raises the change notification.
					Color = new SolidColorBrush( color );

				}
			}
		}
		#endregion
	}

}
