using System;
using System.Linq;

using JALDETIX.Win.Common;

using RadarTypeLiquidLevelGauge.Models.ChildUnitSetting;
using RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;


namespace RadarTypeLiquidLevelGauge.Models.ChildUnit
{
	/// <summary>
	/// 子機リストを保持するクラス。
	/// </summary>
	internal class ChildUnitHolder
	{
		/// <summary>
		/// This holder owns the settings file; every Set method changes the shared Setting object
		/// and then rewrites the whole file.
		/// </summary>
		private readonly ChildUnitSettingHolder _childUnitSettingHolder = new ChildUnitSettingHolder(needsToLoad: true);

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="isParentCommunicationSuccessful">親機の通信結果。</param>
		public ChildUnitHolder(Func<bool?> isParentCommunicationSuccessful)
		{
			Items = CreateItems(isParentCommunicationSuccessful);
		}

		/// <summary>
		/// 子機設定リストを子機に変換して返す。
		/// </summary>
		/// <param name="isParentCommunicationSuccessful">親機の通信結果。</param>
		/// <returns>生成した子機配列。</returns>
		private ChildUnit[] CreateItems(Func<bool?> isParentCommunicationSuccessful)
		{
			// Sensors are created once, in file order, when this holder is constructed; settings
			// added later are not picked up by Items.
			return _childUnitSettingHolder.GetItems().Select(item => new ChildUnit(item, isParentCommunicationSuccessful)).ToArray();
		}

		/// <summary>
		/// 子機リスト。
		/// </summary>
		public ChildUnit[] Items { get; }

		/// <summary>
		/// 子機リストの要素を子機IDで指定して更新する。
		/// </summary>
		/// <param name="unitId">子機ID。</param>
		/// <param name="remainingRate">残量率。</param>
		/// <param name="communicationFailedCount">通信失敗回数。</param>
		/// <param name="isCommunicationSuccessful">通信成功したか(親機からの返答があったか)。</param>
		public void UpdateItem(string unitId, int remainingRate, int communicationFailedCount, bool isCommunicationSuccessful)
		{
			var childUnit = Items.FirstOrDefault(n => n.Setting.UnitId == unitId);
			if (childUnit == null)
			{
				DebugLog.PutLog($"存在しない子機IDのため更新できない。{nameof(unitId)}={unitId}", DebugLog.Division.Error);
				return;
			}
			// Only a changed value is logged, but the receive time and property notifications are
			// updated on every call.
			var isChanged = childUnit.RemainingRate != remainingRate || childUnit.CommunicationFailedCount != communicationFailedCount || childUnit.IsCommunicationSuccessful != isCommunicationSuccessful;
			childUnit.RemainingRate = remainingRate;
			childUnit.CommunicationFailedCount = communicationFailedCount;
			childUnit.IsCommunicationSuccessful = isCommunicationSuccessful;
			// The receive time is the local time at which this update happened, not a time
			// reported by the sensor.
			childUnit.LastReceiveDate = DateTime.Now;
			if (isChanged)
			{
				DebugLog.PutLog($"子機情報を更新。{childUnit}");
			}

			childUnit.RaisePropertyChanged();
		}

		/// <summary>
		/// 子機リストを強制更新。
		/// </summary>
		public void RaisePropertyChanged()
		{
			foreach (var item in Items)
			{
				item.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// 子機IDが設定されていて表示対象の子機の子機設定のみを返す。
		/// </summary>
		/// <returns>子機設定。</returns>
		public Models.ChildUnitSetting.ChildUnitSetting[] GetChildUnitSettingsIfUnitIdConfigured()
		{
			// Sensors that are hidden or have no ID are left out.
			return Items.Where(n => !string.IsNullOrEmpty(n.Setting.UnitId)&&n.Setting.Visible).Select(n => n.Setting).ToArray();
		}

		/// <summary>
		/// 号機Noから該当する子機を探して、子機IDを設定して子機設定ファイルに保存する。
		/// </summary>
		/// <param name="machineNo">号機No。</param>
		/// <param name="unitId">子機ID。</param>
		/// <returns>
		/// 成功したらtrue。それ以外はfalse。
		/// 失敗する可能性。
		/// ・該当の号機Noが存在しない。
		/// ・重複のある子機IDを設定しようとした。
		/// </returns>
		public bool SetAndSaveUnitId(int machineNo, string unitId)
		{
			var unit = Items.FirstOrDefault(n => n.Setting.MachineNo == machineNo);
			if (unit == null)
			{
				DebugLog.PutLog($"指定された号機Noが存在しないため、子機IDを設定できない。号機No:{machineNo}。子機ID:{unitId}", DebugLog.Division.Error);
				return false;
			}

			// Only other machine numbers are checked, so setting a unit to its own current ID
			// succeeds. An empty ID clears the unit's ID and is never a duplicate.
			var unitIdExisting = Items.FirstOrDefault(n => n.Setting.MachineNo != machineNo && unitId != string.Empty && (n.Setting.UnitId == unitId));
			if (unitIdExisting != null)
			{
				DebugLog.PutLog(
					$"重複する子機IDを設定できない。設定しようとした号機No:{machineNo}。設定しようとした子機ID:{unitId}。子機IDが重複している子機:{unitIdExisting}",
					DebugLog.Division.Error
				);
				return false;
			}

			unit.Setting.SetUnitId(unitId);
			return SaveToTsv();
		}

		/// <summary>
		/// 子機設定の情報を子機設定ファイルに保存する。
		/// </summary>
		/// <returns>保存に成功したらtrue。失敗したらfalse。設定はメモリ上には残る。</returns>
		private bool SaveToTsv()
		{
			if (_childUnitSettingHolder.SaveToTsv(true, out string message))
			{
				DebugLog.PutLog("子機設定ファイルの保存に成功。" + _childUnitSettingHolder.FilePath);
				return true;
			}
			else
			{
				DebugLog.PutLog("子機設定ファイルの保存に失敗。" + _childUnitSettingHolder.FilePath + "。" + message, DebugLog.Division.Error);
				return false;
			}
		}

		/// <summary>
		/// 号機Noから該当する子機を探して、コメント関連パラメータを設定して子機設定ファイルに保存する。
		/// </summary>
		/// <param name="machineNo">号機No。</param>
		/// <param name="comment">コメント。</param>
		/// <returns>
		/// 成功したらtrue。それ以外はfalse。
		/// 失敗する可能性。
		/// ・該当の号機Noが存在しない。
		/// </returns>
		public bool SetAndSaveComment(int machineNo, string comment)
		{
			var unit = Items.FirstOrDefault(n => n.Setting.MachineNo == machineNo);
			if (unit == null)
			{
				DebugLog.PutLog($"指定された号機Noが存在しないため、コメントを設定できない。号機No:{machineNo}。コメント:{comment}", DebugLog.Division.Error);
				return false;
			}

			unit.Setting.SetComment(comment);
			return SaveToTsv();
		}

		/// <summary>
		/// 号機Noから該当する子機を探して、コメント２を設定して子機設定ファイルに保存する。
		/// </summary>
		/// <param name="machineNo">号機No。</param>
		/// <param name="comment2">コメント２。</param>
		/// <returns>
		/// 成功したらtrue。それ以外はfalse。
		/// 失敗する可能性。
		/// ・該当の号機Noが存在しない。
		/// </returns>
		public bool SetAndSaveComment2(int machineNo, string comment2)
		{
			var unit = Items.FirstOrDefault(n => n.Setting.MachineNo == machineNo);
			if (unit == null)
			{
				DebugLog.PutLog($"指定された号機Noが存在しないため、コメント２を設定できない。号機No:{machineNo}。コメント２:{comment2}", DebugLog.Division.Error);
				return false;
			}

			unit.Setting.SetComment2(comment2);
			return SaveToTsv();
		}

		/// <summary>
		/// 号機Noから該当する子機を探して、表示有無パラメータを設定して子機設定ファイルに保存する。
		/// </summary>
		/// <param name="machineNo">号機No。</param>
		/// <param name="visible">表示有無。</param>
		/// <returns>
		/// 成功したらtrue。それ以外はfalse。
		/// 失敗する可能性。
		/// ・該当の号機Noが存在しない。
		/// </returns>
		public bool SetAndSaveVisible(int machineNo, bool visible)
		{
			var unit = Items.FirstOrDefault(n => n.Setting.MachineNo == machineNo);
			if (unit == null)
			{
				DebugLog.PutLog($"指定された号機Noが存在しないため、表示有無を設定できない。号機No:{machineNo}。表示有無:{visible}", DebugLog.Division.Error);
				return false;
			}
			unit.Setting.SetVisible(visible);
			return SaveToTsv();
		}

		/// <summary>
		/// 号機Noから該当する子機を探して、子機設定ファイルに保存する。
		/// </summary>
		/// <param name="machineNo">号機No。</param>
		/// <returns>
		/// 成功したらtrue。それ以外はfalse。
		/// 失敗する可能性。
		/// ・該当の号機Noが存在しない。
		/// </returns>
		public bool Save(int machineNo)
		{
			// The machine number is checked only to confirm it exists; the whole settings file is
			// saved regardless of which sensor it names.
			var unit = Items.FirstOrDefault(n => n.Setting.MachineNo == machineNo);
			if (unit == null)
			{
				DebugLog.PutLog($"指定された号機Noが存在しないため、保存できない。号機No:{machineNo}", DebugLog.Division.Error);
				return false;
			}

			return SaveToTsv();
		}
	}
}
