/*
 * Tests the measurement history kept as one UTF-8 TSV file per day under
 * DataDirectory/yyyy/yyyyMM: saving and appending readings, finding the newest reading and next
 * fetch start, reading by unit and time across days, loading older or bad rows, and the Shift_JIS
 * CSV export. The constructor deletes the whole data folder, and xUnit builds a new instance per
 * test, so each test starts without history.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RadarTypeLiquidLevelGauge.Configurations;
using RadarTypeLiquidLevelGauge.Models.MeasuredData;
using RadarTypeLiquidLevelGauge.Models.UserOutputCsv;
using Xunit;

namespace RadarTypeLiquidLevelGauge.Tests
{
    public class MeasuredHistoryTests
    {
        public MeasuredHistoryTests()
        {
            if (Directory.Exists(ApplicationConfiguration.DataDirectory))
            {
                Directory.Delete(ApplicationConfiguration.DataDirectory, true);
            }
        }

        /// <summary>
        /// Unit ID is machineNo + 1 in four digits, so machine 1 gets 0002.
        /// </summary>
        private static MeasuredItem Item(DateTime time, int machineNo, int remainingRate)
            => new MeasuredItem(time, machineNo, $"{machineNo + 1:D4}", remainingRate, $"タンク{machineNo}", "");

        private static void SaveDay(DateTime day, params MeasuredItem[] items)
        {
            // false: the holder does not read the existing day file first, unlike true.
            var holder = new MeasuredItemHolder(false, day);
            foreach (var item in items) holder.AddItem(item);
            Assert.True(holder.SaveToTsv(true, out var message), message);
        }

        [Fact]
        public void HolderAddsReadingsOnceAndSavesTheDayFile()
        {
            var day = new DateTime(2024, 3, 5);
            var holder = new MeasuredItemHolder(true, day);
            // Added out of order, with 10:00 twice; the file must hold it once, sorted by time.
            holder.AddItem(Item(day.AddHours(10.5), 2, 60));
            holder.AddItem(Item(day.AddHours(10), 1, 50));
            holder.AddItem(Item(day.AddHours(10), 1, 50));

            Assert.True(holder.SaveToTsv(true, out var message), message);

            var path = Path.Combine(ApplicationConfiguration.DataDirectory, "2024", "202403", "MeasuredData_20240305.tsv");
            Assert.Equal(path, holder.FilePath);
            // The empty second comment leaves a trailing tab on each row.
            Assert.Equal(new[]
            {
                "測定日時\t号機No\t子機ID\t残量率\t子機コメント\t子機コメント２",
                "2024/03/05 10:00:00\t1\t0002\t50\tタンク1\t",
                "2024/03/05 10:30:00\t2\t0003\t60\tタンク2\t",
            }, File.ReadAllLines(path, Encoding.UTF8));
        }

        [Fact]
        public void AppendingOneReadingKeepsTheUnsavedReadingsForTheNextSave()
        {
            var day = new DateTime(2024, 3, 5);
            SaveDay(day, Item(day.AddHours(10), 1, 50));
            var holder = new MeasuredItemHolder(true, day);
            holder.AddItem(Item(day.AddHours(10.25), 1, 45));

            // Appending one reading leaves the unsaved 10:15 reading held, so the full save that
            // follows still writes it.
            Assert.True(holder.SaveToTsv(Item(day.AddHours(10.5), 1, 40), out var message), message);
            Assert.True(holder.SaveToTsv(false, out message), message);

            Assert.Contains("2024/03/05 10:15:00\t1\t0002\t45\tタンク1\t", File.ReadAllLines(holder.FilePath, Encoding.UTF8));
        }

        [Fact]
        public void LastMeasuredTimeIsTheNewestReadingAndTheNextFetchStartsAnIntervalAfterIt()
        {
            SaveDay(new DateTime(2024, 3, 4), Item(new DateTime(2024, 3, 4, 23, 45, 0), 1, 50));
            // The 3-6 file is empty, so the newest reading is 10:15 on 3-5, ahead of 23:45 on 3-4.
            SaveDay(new DateTime(2024, 3, 5), Item(new DateTime(2024, 3, 5, 10, 15, 0), 2, 40), Item(new DateTime(2024, 3, 5, 10, 0, 0), 1, 50));
            SaveDay(new DateTime(2024, 3, 6));

            Assert.Equal(new DateTime(2024, 3, 5, 10, 15, 0), MeasuredItemHolder.GetLastMeasuredTime());

            // The next fetch starts one 15-minute interval after the newest reading.
            var manager = new MeasuredItemManager(new CancellationTokenSource(), null);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 30, 0), manager.NextHistoryFetchStart);
        }

        [Fact]
        public void WithoutHistoryTheNextFetchStartsTodayAndNoTimeIsFound()
        {
            Assert.Null(MeasuredItemHolder.GetLastMeasuredTime());
            // With no files, the fetch start is midnight today.
            Assert.Equal(DateTime.Now.Date, new MeasuredItemManager(new CancellationTokenSource(), null).NextHistoryFetchStart);
        }

        [Fact]
        public async Task MeasuredItemsAreFilteredByUnitAndTimeRangeAcrossDays()
        {
            SaveDay(new DateTime(2024, 3, 4), Item(new DateTime(2024, 3, 4, 23, 0, 0), 1, 51), Item(new DateTime(2024, 3, 4, 23, 30, 0), 1, 52));
            SaveDay(new DateTime(2024, 3, 5), Item(new DateTime(2024, 3, 5, 0, 30, 0), 1, 53), Item(new DateTime(2024, 3, 5, 0, 30, 0), 2, 60),
                Item(new DateTime(2024, 3, 5, 2, 0, 0), 1, 54));
            var manager = new MeasuredItemManager(new CancellationTokenSource(), null);

            // 0002 is machine 1: the range from 23:15 on 3-4 to 01:00 on 3-5 spans both files,
            // leaving out 51 as too early and 54 as too late.
            var unitItems = await manager.GetMeasuredItemsAsync("0002", new DateTime(2024, 3, 4, 23, 15, 0), new DateTime(2024, 3, 5, 1, 0, 0));
            Assert.Equal(new[] { 52, 53 }, unitItems.Select(n => n.RemainingRate));

            // An empty ID means all units; the two 00:30 readings come back, machine 1 first.
            var allItems = await manager.GetMeasuredItemsAsync(string.Empty, new DateTime(2024, 3, 5), new DateTime(2024, 3, 5, 1, 0, 0));
            Assert.Equal(new[] { 53, 60 }, allItems.Select(n => n.RemainingRate));
        }

        [Fact]
        public void DayFileRowsWithoutTheSecondCommentStillLoadAndBadRowsAreReported()
        {
            var day = new DateTime(2024, 3, 5);
            var path = MeasuredItemHolder.GetFilePath(day);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A five-column row without the second comment loads with an empty Comment2.
            File.WriteAllText(path, "測定日時\t号機No\t子機ID\t残量率\t子機コメント\r\n2024/03/05 10:00:00\t1\t0002\t50\tタンク1\r\n");

            var item = Assert.Single(new MeasuredItemHolder(true, day).GetItems());
            Assert.Equal(50, item.RemainingRate);
            Assert.Equal("タンク1", item.Comment);
            Assert.Equal("", item.Comment2);

            // Adds a five-digit ID and a row cut after the unit number; LoadFromTsv returns false
            // and its message names both rows' errors.
            File.AppendAllText(path, "2024/03/05 10:15:00\t1\t00002\t50\tタンク1\r\n2024/03/05 10:30:00\t1\r\n");
            var holder = new MeasuredItemHolder(false, day);
            Assert.False(holder.LoadFromTsv(out var message));
            Assert.Contains("子機IDが4文字を超過", message);
            Assert.Contains("子機IDをパースできない", message);
        }

        [Fact]
        public void CsvExportIsWrittenInShiftJisWithItsHeader()
        {
            var path = Path.Combine(CommonLibraryTests.NewTempDirectory(), "export.csv");
            var holder = new UserOutputCsvItemHolder(path);
            // The export has no unit ID column.
            holder.SetItems(new[] { Item(new DateTime(2024, 3, 5, 10, 0, 0), 1, 50) }.Select(UserOutputCsvItem.Create).ToList());

            Assert.True(holder.SaveToTsv(true, out var message), message);

            Assert.Equal(new[] { "測定日時,号機No,残量率,コメント,コメント2", "2024/03/05 10:00:00,1,50,タンク1," },
                File.ReadAllLines(path, Encoding.GetEncoding("Shift_JIS")));
            // The first 8 bytes must be the Shift_JIS bytes of the first header word, so there is
            // no byte order mark before it.
            Assert.Equal(Encoding.GetEncoding("Shift_JIS").GetBytes("測定日時"), File.ReadAllBytes(path).Take(8));
        }
    }
}
