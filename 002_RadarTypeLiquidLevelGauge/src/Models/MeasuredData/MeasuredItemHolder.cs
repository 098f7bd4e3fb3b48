/*
 * Keeps one day's measurement-history rows in a tab-separated file inside a year/month folder
 * tree, using MeasuredItem for column conversion and field-by-field equality. The constructor
 * fixes the file path from the date and can load the file at once. AddItem adds rows without
 * duplicates and keeps them sorted. GetLastMeasuredTime searches the folder tree from the newest
 * name down, loading one day at a time until it finds a file with rows.
 */
using RadarTypeLiquidLevelGauge.Configurations;
using System;
using System.IO;
using System.Linq;

namespace RadarTypeLiquidLevelGauge.Models.MeasuredData
{
	/// <summary>
	/// 測定履歴ホルダ
	/// </summary>
	public class MeasuredItemHolder : JALDETIX.Win.Common.ListModelBase<MeasuredItem>
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MeasuredItemHolder( bool needsToLoad, DateTime measuredDateTime ) : base( GetFilePath( measuredDateTime ), true, null, "\t" )
		{
			// A load failure is only logged, not thrown, so construction itself does not fail on a
			// load error.
			if ( needsToLoad )
			{
				if ( !LoadFromTsv( out var errorStr ) )
				{
					JALDETIX.Win.Common.DebugLog.PutLog(
						"測定履歴ファイルの読込失敗。" + FilePath +
						"。" + errorStr,
						JALDETIX.Win.Common.DebugLog.Division.Information );
				}
			}
		}

		/// <summary>
		/// ファイルパスを設定
		/// </summary>
		/// <param name="measuredDateTime"></param>
		/// <returns></returns>
		public static string GetFilePath( DateTime measuredDateTime )
		{
			// Builds DataDirectory\yyyy\yyyyMM\MeasuredData_yyyyMMdd.tsv, one file per calendar
			// day. The time of day plays no part, so any two times on the same date share one
			// file.
			return Path.Combine(
				ApplicationConfiguration.DataDirectory,
				$"{measuredDateTime:yyyy}",
				$"{measuredDateTime:yyyyMM}",
				$"MeasuredData_{measuredDateTime:yyyyMMdd}.tsv" );
		}

		/// <summary>
		/// 最後に測定した日時を取得
		/// </summary>
		/// <returns></returns>
		public static DateTime? GetLastMeasuredTime()
		{
			try
			{
				if ( !Directory.Exists( ApplicationConfiguration.DataDirectory ) )
				{
					return null;
				}

				//「年」の格納フォルダー	
				var yearPaths = Directory.GetDirectories( ApplicationConfiguration.DataDirectory )
					.Where( dir => { return System.Text.RegularExpressions.Regex.IsMatch( System.IO.Path.GetFileName( dir ), @"20[0-9][0-9]" ); } )
					.OrderByDescending( d => d )
					.ToList();

				// Year folders are sorted newest first by full path, which works because they
				// share one parent and have four-digit names. With no year folder, there is no
				// history to search.
				if ( yearPaths.Count == 0 )
				{
					return null;
				}

				foreach ( var year in yearPaths )//年フォルダ
				{
					//「年月」の格納フォルダー	
					var monthPaths = Directory.GetDirectories( year )
						.Where( dir => { return System.Text.RegularExpressions.Regex.IsMatch( System.IO.Path.GetFileName( dir ), @"20[0-9][0-9][0-1][0-9]" ); } )
						.OrderByDescending( d => d )
						.ToList();

					// A year folder without month folders is skipped, and the search moves on to
					// the previous year.
					if ( monthPaths.Count == 0 )
					{
						continue;
					}

					foreach ( var month in monthPaths )//年月フォルダ
					{
						//測定履歴ファイルを格納
						var fileNames = Directory.GetFiles( month )
							.Where(
								file =>
								{
									return System.Text.RegularExpressions.Regex.IsMatch(
										System.IO.Path.GetFileName( file ),
										@"MeasuredData_20[0-9][0-9][0-1][0-9][0-3][0-9].tsv" );
								} )
							.OrderByDescending( f => f )
							.ToList();

						// Files are tried newest first, and only a file that yields at least one
						// row ends the search, so empty or unreadable days fall through to older
						// ones.
						foreach ( var file in fileNames )
						{
							// The text after the prefix must be an exact yyyyMMdd date; a name
							// that passed the filter but fails this parse is skipped.
							if ( DateTime.TryParseExact(
									Path.GetFileNameWithoutExtension( file ).Substring( "MeasuredData_".Length ),
									"yyyyMMdd", null,
									System.Globalization.DateTimeStyles.None,
									out var measuredDate ) )
							{
								var holder = new MeasuredItemHolder(
									true,
									measuredDate );

								var items = holder.GetItems();
								if ( items.Length > 0 )
								{
									// The newest timestamp inside the file is returned, not the
									// last row, so row order in the file does not matter.
									return items
										.OrderByDescending( i => i.MeasurementDateTime )
										.FirstOrDefault()?.MeasurementDateTime;
								}
							}
						}
					}
				}

			}
			catch ( Exception ex )
			{
				// Any exception during the search is logged, and the method then returns null, the
				// same result as when nothing is found.
				JALDETIX.Win.Common.DebugLog.PutLog( $"{ex}", JALDETIX.Win.Common.DebugLog.Division.Error );
			}

			return null;
		}

		/// <summary>
		/// 文字列配列から変換する
		/// </summary>
		/// <param name="columns"></param>
		/// <param name="toItem"></param>
		/// <param name="errorMessage"></param>
		/// <returns></returns>
		protected override bool TryParse( string[] columns, out MeasuredItem toItem, out string errorMessage )
		{
			return MeasuredItem.TryParse( columns, out toItem, out errorMessage );
		}

		/// <summary>
		/// 文字列配列へ変換する
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		protected override string[] ToColumns( MeasuredItem item )
		{
			return MeasuredItem.ToColumns( item );
		}

		/// <summary>
		/// 等しい値か
		/// </summary>
		/// <param name="item1"></param>
		/// <param name="item2"></param>
		/// <returns></returns>
		protected override bool EqualsKey( MeasuredItem item1, MeasuredItem item2 )
		{
			if ( item1 == null || item2 == null )
			{
				return false;
			}

			// Rows are keyed on all six fields, so rows that differ only in a comment count as
			// different.
			return item1.EqualsValue( item2 );
		}

		/// <summary>
		/// Six header titles, in the same order as the columns written by MeasuredItem.ToColumns.
		/// </summary>
		protected override string[] ColumnTitles => new[] { "測定日時", "号機No", "子機ID", "残量率", "子機コメント", "子機コメント２" };

		public void AddItem( MeasuredItem item )
		{
			var items = GetItems().ToList();
			// A row equal to an existing one on all six fields is logged and dropped, leaving the
			// list unchanged.
			if ( items.Any( n => n.EqualsValue( item ) ) )
			{

				JALDETIX.Win.Common.DebugLog.PutLog(
							$"既に存在する履歴のため設定しない。" +
							$"FilePath：{FilePath}。item:{item}",
							JALDETIX.Win.Common.DebugLog.Division.Information );
				return;
			}

			items.Add( item );
			// The list is re-sorted by time and then by machine number, so an older measurement
			// added late lands in its place rather than at the end.
			SetItems( items.OrderBy( n => n.MeasurementDateTime ).ThenBy( n => n.MachineNo ).ToList() );
		}
	}
}
