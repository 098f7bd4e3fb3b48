/*
 * Checks the shared library against real files in per-test temp folders: DebugLog level filtering
 * and old-file deletion, TaskManager running, cancelling and awaiting tasks, ModelManager change
 * tracking with save and load, Universal helpers, and INI reads and writes. Parallel runs are
 * turned off for the whole assembly, since DebugLog and ModelMangers are used through static calls
 * and the measurement tests share one data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using JALDETIX.Win.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RadarTypeLiquidLevelGauge.Tests
{
    public class CommonLibraryTests
    {
        internal static string NewTempDirectory()
        {
            var dir = Path.Combine(Path.GetTempPath(), "RadarTypeLiquidLevelGauge.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void DebugLogWritesMessagesAtOrAboveItsLevelIntoTheDayFile()
        {
            var dir = NewTempDirectory();
            // At level Warning, PutLog without a level must be dropped, while Warning and Error
            // lines carry [W] and [E].
            DebugLog.Initialize(dir, "test.log", 7, DebugLog.Division.Warning);

            DebugLog.PutLog("below the level");
            DebugLog.PutLog("at the level", DebugLog.Division.Warning);
            DebugLog.PutLog("above the level", DebugLog.Division.Error);

            // The day file is the given name with today's date before the extension, such as
            // test20240305.log.
            var text = File.ReadAllText(Path.Combine(dir, $"test{DateTime.Now:yyyyMMdd}.log"));
            Assert.DoesNotContain("below the level", text);
            Assert.Contains("[W] at the level", text);
            Assert.Contains("[E] above the level", text);
        }

        [Fact]
        public void DebugLogInitializeDeletesFilesOlderThanTheKeepDays()
        {
            var dir = NewTempDirectory();
            // Eight days back is past a 7-day keep and must go; exactly seven days back must stay,
            // pinning the boundary.
            var old = Path.Combine(dir, $"test{DateTime.Now.AddDays(-8):yyyyMMdd}.log");
            var kept = Path.Combine(dir, $"test{DateTime.Now.AddDays(-7):yyyyMMdd}.log");
            File.WriteAllText(old, "old");
            File.WriteAllText(kept, "kept");

            DebugLog.Initialize(dir, "test.log", 7, DebugLog.Division.Debug);

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public async Task TaskManagerRunsATaskAndReturnsItsValue()
        {
            var taskManager = new TaskManager();
            var updates = 0;

            // The task is handed over unstarted, so the manager starts it; the callback runs twice
            // during the call and the name is inactive once it ends.
            var value = await taskManager.AddTaskRunWaitAsync(new Task<int>(() => 42), "answer", new CancellationTokenSource(), () => updates++);

            Assert.Equal(42, value);
            Assert.Equal(2, updates);
            Assert.False(taskManager.IsActive("answer"));
        }

        [Fact]
        public void TaskManagerWaitEndAllCancelsARunningTaskAndWaitsForIt()
        {
            var taskManager = new TaskManager();
            var tokenSource = new CancellationTokenSource();
            var task = new Task(() =>
            {
                while (!tokenSource.Token.IsCancellationRequested) Thread.Sleep(10);
            });
            // Registered with its token source before Start; the loop ends only when that source
            // is cancelled.
            taskManager.AddTask(task, "polling", tokenSource);
            task.Start();
            Assert.True(taskManager.IsActive("polling"));

            // WaitEndAll must cancel through the registered source and see the task end within
            // 5000 ms.
            Assert.True(taskManager.WaitEndAll(5000));

            Assert.True(task.IsCompleted);
            Assert.False(taskManager.IsActive());
        }

        [Fact]
        public void TaskManagerWaitEndAllStillWaitsForTheOthersWhenATaskEndsCancelled()
        {
            var taskManager = new TaskManager();
            var cancelledSource = new CancellationTokenSource();
            // Built with its own token, so ThrowIfCancellationRequested ends it Canceled rather
            // than Faulted.
            var cancelled = new Task(() =>
            {
                while (true) cancelledSource.Token.ThrowIfCancellationRequested();
            }, cancelledSource.Token);
            var slowSource = new CancellationTokenSource();
            // Keeps running 300 ms after its cancel, so a wait that stopped at the first cancelled
            // task would find it still running.
            var slow = new Task(() =>
            {
                while (!slowSource.Token.IsCancellationRequested) Thread.Sleep(10);
                Thread.Sleep(300);
            });
            taskManager.AddTask(cancelled, "cancelled", cancelledSource);
            taskManager.AddTask(slow, "slow", slowSource);
            cancelled.Start();
            slow.Start();

            Assert.True(taskManager.WaitEndAll(5000));

            Assert.True(cancelled.IsCanceled);
            Assert.True(slow.IsCompleted);
        }

        [DataContract]
        public class SampleModel : IDeepCopyable<SampleModel>
        {
            [DataMember]
            public string Name { get; set; }

            /// <summary>
            /// DeepCopy and EqualsValue are what IDeepCopyable asks of a managed model; only Name
            /// is serialized.
            /// </summary>
            public SampleModel DeepCopy() => new SampleModel { Name = Name };

            public bool EqualsValue(SampleModel target) => target != null && target.Name == Name;
        }

        [Fact]
        public void ModelManagerSavesTheModelAndReadsItBack()
        {
            // Init registers the managed types; writer and reader are two managers of one type and
            // share the set value, as IsUpdate on the reader shows.
            ModelMangers.Init(new List<Type> { typeof(SampleModel) });
            var dir = NewTempDirectory();
            var writer = new ModelManager<SampleModel> { SerializeDirectory = dir };
            var reader = new ModelManager<SampleModel>();

            writer.Set(new SampleModel { Name = "tank" });
            // IsUpdate reports a change once and is false until the next Set.
            Assert.True(reader.IsUpdate());
            Assert.False(reader.IsUpdate());
            // Only 'tank' is saved; the later 'changed' stays in memory, so Load must read 'tank'
            // back.
            writer.Save();
            writer.Set(new SampleModel { Name = "changed" });

            reader.Load(dir);
            Assert.Equal("tank", reader.Get().Name);
        }

        [Fact]
        public void UniversalChecksIpAddressTextAndSplitsLists()
        {
            // Only dotted four-part IPv4 text passes; a short form, IPv6 and a name fail.
            Assert.True(Universal.IsIpAddressText("192.0.2.10"));
            Assert.False(Universal.IsIpAddressText("192.2"));
            Assert.False(Universal.IsIpAddressText("::1"));
            Assert.False(Universal.IsIpAddressText("tank"));

            // Seven items in groups of 3 give 3, 3 and 1 in order, so the last group starts with
            // 7.
            var groups = Universal.Split(Enumerable.Range(1, 7).ToList(), 3);
            Assert.Equal(new[] { 3, 3, 1 }, groups.Select(g => g.Count));
            Assert.Equal(7, groups[2][0]);
        }

        [Fact]
        public void UniversalIsWithinIntervalWindowChecksTheMinuteAroundEachInterval()
        {
            // Interval 15 minutes, margin 2: 10:14 is 1 minute before 10:15 and 10:58 is 2 before
            // 11:00, both inside; 10:07 is 7 from 10:00 and 8 from 10:15, outside. A zero interval
            // or negative margin throws.
            Assert.True(Universal.IsWithinIntervalWindow(new DateTime(2024, 3, 5, 10, 14, 0), 15, 2));
            Assert.True(Universal.IsWithinIntervalWindow(new DateTime(2024, 3, 5, 10, 58, 0), 15, 2));
            Assert.False(Universal.IsWithinIntervalWindow(new DateTime(2024, 3, 5, 10, 7, 0), 15, 2));
            Assert.Throws<ArgumentException>(() => Universal.IsWithinIntervalWindow(DateTime.Now, 0, 2));
            Assert.Throws<ArgumentException>(() => Universal.IsWithinIntervalWindow(DateTime.Now, 15, -1));
        }

        [Fact]
        public void UniversalCopiesDirectoriesAndRefusesAMissingSourceFile()
        {
            var source = NewTempDirectory();
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            var destination = Path.Combine(NewTempDirectory(), "copy");

            Assert.True(Universal.CopyDirectory(source, destination, out var copyError), copyError);
            Assert.Equal("a", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(destination, "sub", "b.txt")));

            var missing = Path.Combine(source, "missing.txt");
            // A missing source fails with its path in the message and must leave no new folder
            // behind.
            Assert.False(Universal.FileCopyWithCreateDirectory(missing, Path.Combine(destination, "new", "x.txt"), out var error));
            Assert.Contains(missing, error);
            Assert.False(Directory.Exists(Path.Combine(destination, "new")));
        }

        [Fact]
        public void InitialFileControllerReadsWritesAndDeletesKeys()
        {
            var ini = Path.Combine(NewTempDirectory(), "test.ini");

            Assert.True(InitialFileController.SetIniString(ini, "Tank", "Name", "No1"));
            Assert.True(InitialFileController.SetIniString(ini, "Tank", "Count", "x5"));
            Assert.True(InitialFileController.SetIniString(ini, "Other", "Name", "No2"));
            Assert.True(InitialFileController.SetIniString(ini, "Tank", "Name", "No3"));

            Assert.Equal("No3", InitialFileController.GetIniString(ini, "Tank", "Name", "none"));
            Assert.Equal("No2", InitialFileController.GetIniString(ini, "Other", "Name"));
            // 'x5' is not a number, so the default 7 comes back.
            Assert.Equal(7, InitialFileController.GetIniInteger(ini, "Tank", "Count", 7));

            // A null value deletes the key, so the default returns, while Name in Other stays.
            Assert.True(InitialFileController.SetIniString(ini, "Tank", "Name", null));
            Assert.Equal("none", InitialFileController.GetIniString(ini, "Tank", "Name", "none"));
            Assert.Equal("No2", InitialFileController.GetIniString(ini, "Other", "Name"));
        }
    }
}
