/*
 * Keeps the saved measurement history in step with the parent unit. PollingAsync wakes each minute
 * and, once the next fetch start is due, asks the parent for every configured child unit's history
 * one hour at a time, groups the items by history file and saves them. NextHistoryFetchStart is
 * the shared cursor, guarded by its own lock, and CreateNextHistoryFetchStart moves it. A one-slot
 * semaphore keeps history saves apart from the per-day loads in GetMeasuredItemsAsync.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using JALDETIX.Win.Common;

using RadarTypeLiquidLevelGauge.Models.ChildUnit;
using RadarTypeLiquidLevelGauge.ParentUnitController;
using RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;

namespace RadarTypeLiquidLevelGauge.Models.MeasuredData
{
	/// <summary>
	/// 測定データのマネージャ。
	/// </summary>
	internal class MeasuredItemManager
	{
		private readonly CancellationTokenSource _cancellationTokenSource;
		private readonly ParentUnitController.ParentUnitController _parentUnitController;

		/// <summary>
		/// Starts at today's midnight; the constructor replaces it when saved history exists.
		/// </summary>
		private DateTime _nextHistoryFetchStart = DateTime.Now.Date;
		private readonly object _lockNextHistoryFetchStart = new object();

		/// <summary>
		/// 次に測定履歴を親機から取得する開始日時。
		/// </summary>
		public DateTime NextHistoryFetchStart
		{
			get
			{
				lock (_lockNextHistoryFetchStart)
				{
					return _nextHistoryFetchStart;
				}
			}
			set
			{
				lock (_lockNextHistoryFetchStart)
				{
					_nextHistoryFetchStart = value;
				}
			}
		}

		/// <summary>
		/// 測定データの履歴ファイルへの操作はこのセマフォで排他制御する。
		/// </summary>
		private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

		/// <summary>
		/// 測定履歴の間隔。単位は分。
		/// </summary>
		public static readonly int MeasuredHistoryInterval = 15;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="cancellationTokenSource">CancellationTokenSource。</param>
		/// <param name="parentUnitController">親機コントローラー。</param>
		public MeasuredItemManager(CancellationTokenSource cancellationTokenSource, ParentUnitController.ParentUnitController parentUnitController)
		{
			_cancellationTokenSource = cancellationTokenSource;
			_parentUnitController = parentUnitController;
			// With isHistoryEmpty false only saved history is consulted, so with no history at all
			// the start stays at today's midnight.
			_nextHistoryFetchStart = CreateNextHistoryFetchStart(isHistoryEmpty: false, _nextHistoryFetchStart);
		}

		/// <summary>
		/// 次に測定履歴を親機から取得する開始日時を生成する。
		/// </summary>
		/// <param name="isHistoryEmpty">保存された測定データの履歴が存在しないか。</param>
		/// <param name="nextHistoryFetchStart">前回の測定データ履歴取得で取得した日時の最小値。</param>
		/// <returns>次に測定履歴を親機から取得する開始日時。</returns>
		private DateTime CreateNextHistoryFetchStart(bool isHistoryEmpty, DateTime nextHistoryFetchStart)
		{
			DateTime ret = nextHistoryFetchStart;
			if (isHistoryEmpty)
			{
				// After an empty hour the cursor advances one hour, but no later than the value
				// from ToYearMonthDayHour for an hour before now. For example, a start of 09:00
				// checked at 15:20 gives 10:00. A later start from saved history takes precedence:
				// a last save at 11:45 gives 12:00.
				DateTime oneHourAgo = DateTime.Now.AddHours(-1).ToYearMonthDayHour();
				ret = oneHourAgo < nextHistoryFetchStart.AddHours(1) ? oneHourAgo : nextHistoryFetchStart.AddHours(1);
				var last = CreateNextHistoryFetchStartFromSavedHistory();
				if (last != null && ret < last.Value)
				{
					ret = last.Value;
				}
			}
			else
			{
				// After a non-empty fetch the cursor comes from the saved files, not the fetched
				// items; with nothing saved the input is returned unchanged.
				var last = CreateNextHistoryFetchStartFromSavedHistory();
				if (last != null)
				{
					ret = last.Value;
				}
			}
			return ret;
		}

		/// <summary>
		/// 保存された測定データ履歴から、最後に測定された時間に測定履歴の間隔を加えた日時を取得する。
		/// </summary>
		/// <returns>保存された測定データ履歴から、最後に測定された時間に測定履歴の間隔を加えた日時。履歴がなければnull。</returns>
		private DateTime? CreateNextHistoryFetchStartFromSavedHistory()
		{
			var last = MeasuredItemHolder.GetLastMeasuredTime();
			if (last == null)
			{
				return null;
			}
			// A last measurement at 10:45 gives 11:00 with the 15-minute interval.
			return last.Value.AddMinutes(MeasuredHistoryInterval);
		}

		/// <summary>
		/// 測定履歴を親機から取得するポーリング処理。
		/// </summary>
		public async void PollingAsync()
		{
			DebugLog.PutLog("測定履歴を親機から取得するポーリング処理開始。");

			while (!_cancellationTokenSource.IsCancellationRequested)
			{
				// Cancellation is checked only at the top of each pass, after this one-minute
				// wait.
				await Task.Delay(TimeSpan.FromMinutes(1));

				if (DateTime.Now < NextHistoryFetchStart)
				{
					continue;
				}

				// A pass is skipped and checked again a minute later when
				// Universal.IsWithinIntervalWindow returns true with the 15-minute interval and 3.
				if (Universal.IsWithinIntervalWindow(DateTime.Now, MeasuredHistoryInterval, 3))
				{
					continue;
				}

				DebugLog.PutLog($"親機から測定履歴取得を開始する日時：{NextHistoryFetchStart:yyyy/MM/dd HH:mm:ss}");

				try
				{
					// Catches up one hour per request until the requested hour ends after the
					// current time, until the start no longer moves (an empty hour held at the
					// previous hour is retried on the next pass), or until a request or save fails.
					while (!_cancellationTokenSource.IsCancellationRequested)
					{
						DateTime fromDateTime = NextHistoryFetchStart;
						DateTime toDateTime = fromDateTime.AddHours(1);
						var (ret, lastDateTime) = await GetAndSaveMeasuredItemsAsync(fromDateTime, toDateTime);
						// A failed request or save leaves the cursor unchanged, so the same hour
						// is requested again on a later pass.
						if (!ret)
						{
							break;
						}

						// A null lastDateTime means no unit returned any item for this hour.
						NextHistoryFetchStart = CreateNextHistoryFetchStart(isHistoryEmpty: lastDateTime == null, NextHistoryFetchStart);
						if (DateTime.Now < toDateTime || NextHistoryFetchStart == fromDateTime)
						{
							break;
						}
					}
				}
				catch (Exception e)
				{
					// An exception ends catching up for this pass only; polling keeps running.
					DebugLog.PutLog($"{e}", DebugLog.Division.Error);
					continue;
				}
			}

			DebugLog.PutLog("測定履歴を親機から取得するポーリング処理終了。");
		}

		/// <summary>
		/// 測定履歴を親機から取得して、保存する。
		/// </summary>
		/// <param name="fromDateTime">測定履歴を親機から取得する開始日時。</param>
		/// <param name="toDateTime">測定履歴を親機から取得する終了日時。</param>
		/// <returns>
		/// (
		///		ret:親機との通信に成功し、ファイルの保存に成功したらtrue。それ以外はfalse。
		///		lastDateTime::親機から測定履歴を取得した最終日時。不明ならnull。
		/// )
		/// </returns>
		private async Task<(bool ret, DateTime? lastDateTime)> GetAndSaveMeasuredItemsAsync(DateTime fromDateTime, DateTime toDateTime)
		{
			DateTime? lastDateTime = null;
			List<MeasuredItemHolder> holders = new List<MeasuredItemHolder>();
			foreach (ChildUnit.ChildUnit childUnit in await _parentUnitController.GetChildUnits())
			{
				DebugLog.PutLog($"測定履歴取得の開始。子機ID:{childUnit.Setting.UnitId}。{fromDateTime:yyyy/MM/dd HH:mm:ss}～{toDateTime:yyyy/MM/dd HH:mm:ss}");
				if (childUnit.Setting.UnitId.Equals(string.Empty))
				{
					continue;
				}

				(bool ret, GetMeasurementHistoryResponseData data) = await _parentUnitController.GetMeasurementHistoryAsync(childUnit.Setting.UnitId, fromDateTime, toDateTime);
				if (!ret)
				{
					// One failing unit abandons the whole hour before anything is saved, dropping
					// items already fetched from other units.
					return (false, null);
				}

				if (data.Items.Any())
				{
					foreach (var item in data.Items)
					{
						// Items are grouped by the file their measurement time maps to, so each
						// file is loaded once and saved once with items from all units.
						var holder = holders.Find(n => n.FilePath == MeasuredItemHolder.GetFilePath(item.MeasurementDateTime));
						if (holder == null)
						{
							holder = new MeasuredItemHolder(needsToLoad: true, item.MeasurementDateTime);
							holders.Add(holder);
						}

						holder.AddItem(MeasuredItem.Create(item, childUnit.Setting));
						if (lastDateTime == null || lastDateTime.Value < item.MeasurementDateTime)
						{
							lastDateTime = item.MeasurementDateTime;
						}
					}
				}

				// Pauses one second after each unit that was queried.
				await Task.Delay(TimeSpan.FromSeconds(1));
			}

			// Saving under the semaphore keeps a file from being written while
			// GetMeasuredItemsAsync creates a holder for it.
			await _semaphore.WaitAsync();
			try
			{
				foreach (MeasuredItemHolder holder in holders)
				{
					if (!holder.SaveToTsv(true, out string message))
					{
						DebugLog.PutLog("測定履歴ファイルの保存に失敗。FilePath：" + holder.FilePath + "。" + message, DebugLog.Division.Error);
						// Holders saved before the failing one stay written, but the whole hour is
						// reported as failed.
						return (false, null);
					}
					DebugLog.PutLog("測定履歴ファイルの保存に成功。" + holder.FilePath);
				}
			}
			finally
			{
				_semaphore.Release();
			}

			DebugLog.PutLog($"最終測定日時。{lastDateTime:yyyy/MM/dd HH:mm:ss}");
			return (true, lastDateTime);
		}

		/// <summary>
		/// 測定データを子機IDと日時で取り出す。
		/// </summary>
		/// <param name="unitId">子機ID。</param>
		/// <param name="fromDateTime">取得開始日時。</param>
		/// <param name="toDateTime">取得終了日時。</param>
		/// <returns>取得したデータ配列。</returns>
		public async Task<MeasuredItem[]> GetMeasuredItemsAsync(string unitId, DateTime fromDateTime, DateTime toDateTime)
		{
			List<MeasuredItem> ret = new List<MeasuredItem>();
			// Walks one day at a time from the start date to the end date inclusive. For example,
			// a range from 23:00 on one day to 01:00 the next loads two days' files. Only items
			// inside the inclusive time range are kept.
			DateTime current = fromDateTime.Date;
			while (current <= toDateTime.Date)
			{
				await _semaphore.WaitAsync();
				MeasuredItemHolder holder = new MeasuredItemHolder(needsToLoad: true, current);
				_semaphore.Release();
				MeasuredItem[] loadedItems = holder.GetItems();
				// An empty or null unitId keeps matching items from every unit.
				MeasuredItem[] data = string.IsNullOrEmpty(unitId) ? loadedItems.Where(n => fromDateTime <= n.MeasurementDateTime && n.MeasurementDateTime <= toDateTime).ToArray() : loadedItems.Where(n => n.UnitId == unitId && fromDateTime <= n.MeasurementDateTime && n.MeasurementDateTime <= toDateTime).ToArray();
				if (data.Any())
				{
					ret.AddRange(data);
				}
				current = current.AddDays(1);
			}
			return ret.ToArray();
		}
	}
}
