/*
 * Holds one measurement-history row (timestamp, machine number, unit ID, remaining rate and two
 * comments) as an immutable value, and converts it to and from a string-array row. TryParse walks
 * ParseConfigurations in order. It feeds each column to that entry's parse function and collects
 * typed values, which the final constructor call casts by index. Because of that, the array order,
 * the casts and ToColumns must change together. Create builds a row from received measurement data
 * plus child-unit settings, and EqualsValue gives the field-by-field comparison used for duplicate
 * checks.
 */
using JALDETIX.Win.Common;
using RadarTypeLiquidLevelGauge.Models.ChildUnitSetting;
using RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;
using System;
using System.Collections.Generic;

namespace RadarTypeLiquidLevelGauge.Models.MeasuredData
{
	/// <summary>
	/// 測定履歴項目
	/// </summary>
	public class MeasuredItem : IDeepCopyable<MeasuredItem>
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="measurementDateTime"></param>
		/// <param name="machineNo"></param>
		/// <param name="unitId"></param>
		/// <param name="remainingRate"></param>
		/// <param name="comment"></param>
		/// <param name="comment2"></param>
		public MeasuredItem( DateTime measurementDateTime, int machineNo, string unitId, int remainingRate, string comment, string comment2 = "" )
		{
			// All properties are get-only, so an instance never changes after this constructor;
			// DeepCopy therefore just rebuilds from the same six values.
			MeasurementDateTime = measurementDateTime;
			MachineNo = machineNo;
			UnitId = unitId;
			RemainingRate = remainingRate;
			Comment = comment;
			Comment2 = comment2;
		}

		/// <summary>
		/// 測定日時
		/// </summary>
		public DateTime MeasurementDateTime { get; }

		/// <summary>
		/// 号機No
		/// </summary>
		public int MachineNo { get; }

		/// <summary>
		/// 子機ID
		/// </summary>
		public string UnitId { get; }

		/// <summary>
		/// 残量率
		/// </summary>
		public int RemainingRate { get; }

		/// <summary>
		/// コメント
		/// </summary>
		public string Comment { get; }

		/// <summary>
		/// コメント２
		/// </summary>
		public string Comment2 { get; }

		#region IDeepCopyable<MeasuredItem> メンバ

		/// <summary>
		/// ディープコピー
		/// </summary>
		/// <returns></returns>
		public MeasuredItem DeepCopy()
		{
			return new MeasuredItem( MeasurementDateTime, MachineNo, UnitId, RemainingRate, Comment, Comment2 );
		}

		public bool EqualsValue( MeasuredItem target )
		{
			// A null target is never equal, rather than throwing on the field reads below.
			if ( target == null )
			{
				return false;
			}

			// DateTime inequality compares ticks only, so two times with equal ticks but different
			// Kind count as equal.
			if ( target.MeasurementDateTime != MeasurementDateTime )
			{
				return false;
			}

			if ( target.MachineNo != MachineNo )
			{
				return false;
			}

			// String inequality compares contents, not references, so equal text read from
			// different rows matches.
			if ( target.UnitId != UnitId )
			{
				return false;
			}

			if ( target.RemainingRate != RemainingRate )
			{
				return false;
			}

			if ( target.Comment != Comment )
			{
				return false;
			}

			if ( target.Comment2 != Comment2 )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// パース設定
		/// </summary>
		private static readonly ParseConfiguration[] ParseConfigurations = new[] {
				new ParseConfiguration("測定日時", null, ParseHelper.TryParseDateTime ),
				new ParseConfiguration("号機No", null, ParseHelper.TryParseInt ),
				new ParseConfiguration("子機ID", 4, ParseHelper.TryParseString ),
				new ParseConfiguration("残量率", null, ParseHelper.TryParseInt ),
				new ParseConfiguration( "コメント", 10, ParseHelper.TryParseString ),
				new ParseConfiguration( "コメント２", 10, ParseHelper.TryParseString )
		};

		/// <summary>
		/// 文字列配列から変換できるか
		/// </summary>
		/// <param name="items"></param>
		/// <param name="toData"></param>
		/// <param name="errorMessage"></param>
		/// <returns></returns>
		public static bool TryParse( string[] items, out MeasuredItem toData, out string errorMessage )
		{
			// Both outputs are reset first, so every false return leaves toData null.
			toData = null;
			errorMessage = string.Empty;

			if ( items == null )
			{
				errorMessage = "文字列配列がnullのためパースできない。";
				return false;
			}

			int itemsIndex = 0;
			var itemList = new List<object>();
			foreach ( var parse in ParseConfigurations )
			{
				// Running out of columns is an error except on the last entry, so a five-column
				// row without the second comment still loads.
				if ( items.Length <= itemsIndex )
				{
					var msg = $"文字列配列の要素数が少ないため、{parse.Title}をパースできない。" +
						$"items.Length={items.Length} itemsIndex={itemsIndex}";

					if ( parse.Title == "コメント２" )
					{
						// Only indices 0 to 4 are filled here, because コメント２ is the sixth
						// configuration and the loop stops on it.
						toData = new MeasuredItem( (DateTime)itemList[0], (int)itemList[1], (string)itemList[2], (int)itemList[3], (string)itemList[4], "" );
						return true;
					}
					else
					{
						errorMessage = msg;
						return false;
					}
				}


				(string parseError, object value) = parse.TryParseFunc( parse.Title, items[ itemsIndex ], parse.MaxLength );
				// Each parse function returns an error text and a value. Any non-empty error
				// rejects the whole row, with the offending column text and its index appended to
				// the message.
				if ( !string.IsNullOrEmpty( parseError ) )
				{
					errorMessage = $"{parseError} 値={items[ itemsIndex ]} itemsIndex={itemsIndex}";
					return false;
				}

				itemList.Add( value );
				itemsIndex++;
			}

			// The loop reads only as many columns as there are configurations, so extra trailing
			// fields are ignored.
			toData = new MeasuredItem( (DateTime)itemList[0], (int)itemList[1], (string)itemList[2], (int)itemList[3], (string)itemList[4], (string)itemList[5] );
			return true;
		}

		/// <summary>
		/// 文字列配列へ変換する
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static string[] ToColumns( MeasuredItem data )
		{
			// The column order matches ParseConfigurations. The timestamp is written to whole
			// seconds, so any sub-second part of MeasurementDateTime is not kept.
			return new[] {
					$"{data.MeasurementDateTime:yyyy/MM/dd HH:mm:ss}",
					$"{data.MachineNo}",
					data.UnitId,
					$"{data.RemainingRate}",
					data.Comment,
					data.Comment2
			};
		}

		/// <summary>
		/// ログ出力用
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			var str = new System.Text.StringBuilder();
			// Builds name,value pairs after a leading space; for example, MachineNo 3 and
			// RemainingRate 75 append ",MachineNo,3" and ",RemainingRate,75".
			str.Append( $" MeasurementDateTime,{MeasurementDateTime:yyyy/MM/dd HH:mm:ss}" );
			str.Append( $",MachineNo,{MachineNo}" );
			str.Append( ",UnitId," + UnitId );
			str.Append( $",RemainingRate,{RemainingRate}" );
			str.Append( ",Comment," + Comment );
			str.Append( ",Comment2," + Comment2 );
			return str.ToString();
		}

		public static MeasuredItem Create( MeasurementHistory receivedData, ChildUnitSetting.ChildUnitSetting setting )
		{
			// Only the timestamp and remaining rate come from the received data; machine number,
			// unit ID and both comments are taken from the setting as it stands at call time.
			return new MeasuredItem( receivedData.MeasurementDateTime, setting.MachineNo, setting.UnitId, receivedData.RemainingRate, setting.Comment, setting.Comment2 );
		}
		#endregion
	}
}
