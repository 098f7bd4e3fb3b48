/*
 * Tracks started tasks, with their names and cancellation sources, in one list guarded by a single
 * lock. AddTask either reuses the slot of an entry whose task has completed or appends a new one.
 * AddTaskRunWaitAsync registers a task that has not been started, starts it, awaits it and calls
 * optional callbacks around those steps. WaitEndAll takes a snapshot of the live entries under the
 * lock, cancels each token source and then waits on each task outside the lock. Liveness is always
 * read from Task.IsCompleted, so entries are never removed, only overwritten by later
 * registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JALDETIX.Win.Common
{
    /// <summary>
    /// タスクマネージャークラス
    /// </summary>
    public class TaskManager
    {
        /// <summary> タスク情報リスト  </summary>
        private readonly List<TaskInformation> _taskInformationItems = new List<TaskInformation>();

        /// <summary>  Lock オブジェクト  </summary>
        private readonly object _lockObject = new object();

        /// <summary> 無期限待機がなし </summary>
        public const int TaskTimeoutTimeNone = 0;

        public TaskManager()
        {
        }

        /// <summary>
        /// 実行中のタスクを追加、もしくは無効タスクを上書きする
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskName"></param>
        /// <param name="tokenSource"></param>
        public void AddTask(Task task, string taskName, CancellationTokenSource tokenSource)
        {
            // The lock keeps two concurrent callers from both picking the same completed slot or
            // appending while another thread enumerates the list.
            lock (_lockObject)
            {
                var data = new TaskInformation(task, taskName, tokenSource);

                //リストに無効タスクがあるなら、その位置にタスク情報を入れる。
                //リストに無効タスクがなければ、リスト追加
                int index = _taskInformationItems.FindIndex(n => n.IsEnable == false);
                // FindIndex returns -1 when every entry is still running. For example, with [A
                // completed, B running], index 0 is found and A's entry is replaced, so the list
                // does not grow.
                if (0 <= index)
                {
                    DebugLog.PutLog($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} 無効タスクを上書 {_taskInformationItems[index].TaskName} => {data.TaskName}");
                    _taskInformationItems[index] = data;
                }
                else
                {
                    _taskInformationItems.Add(data);
                    DebugLog.PutLog($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} タスクを新規追加 {data.TaskName}");
                }
            }
        }

        /// <summary>
        /// タスクを実行して終了を待機する
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskName"></param>
        /// <param name="tokenSource"></param>
        /// <returns></returns>
        /// <exception cref="ApplicationException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="AggregateException"></exception>
        public async Task<T> AddTaskRunWaitAsync<T>(Task<T> task, string taskName, CancellationTokenSource tokenSource, Action updateEnable = null, Action beforeStart = null, Action afterStart = null)
        {
            // The task is registered before Start so that IsActive and WaitEndAll can see it. It
            // must be a cold task built with a Task constructor, because Start throws
            // InvalidOperationException on a task that is already started.
            AddTask(task, taskName, tokenSource);

            //タスクを実行
            beforeStart?.Invoke();
            task.Start();

            // At this point the task has been started, so a callback that queries
            // IsActive(taskName) normally sees true.
            updateEnable?.Invoke();

            //タスクの終了待機
            T retVal = await task;

            //タスク終了後の処理
            afterStart?.Invoke();

            // afterStart runs only after the task has finished, not right after Start, and
            // updateEnable then sees the task as completed. If the awaited task faults or is
            // cancelled, await rethrows and neither of these callbacks runs.
            updateEnable?.Invoke();

            return retVal;
        }

        /// <summary>
        /// 登録済みの全てのタスクの終了待機
        /// </summary>
        /// <param name="waitTimeoutMilliseconds"></param>
        /// <returns></returns>
        public bool WaitEndAll(int waitTimeoutMilliseconds = -1)
        {
            // Stays true unless a timed wait expires; faulted tasks do not make it false.
            bool retv = true;
            try
            {
                // 有効なタスクを抽出
                List<TaskInformation> taskInformations;
                // The snapshot lets AddTask keep working during long waits. A task registered
                // after this point is neither cancelled nor waited on.
                lock (_lockObject)
                {
                    taskInformations = _taskInformationItems.FindAll(elm => elm.IsEnable);
                }

                //全タスクに終了を指示
                foreach (var data in taskInformations)
                {
                    // Cancel only signals the token; a task ends early only if its code observes
                    // that token.
                    data.TokenSource.Cancel();
                    DebugLog.PutLog($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} タスクの終了指示。{data.TaskName}");
                }

                //全タスクの終了待機。WaitAll()は、'null' 参照になる
                foreach (var data in taskInformations)
                {
                    try
                    {
                        // A negative timeout waits forever. Zero checks once without blocking.
                        // Each task gets its own timeout, so 3 tasks at 500 ms can block for up to
                        // 1500 ms in total.
                        if (waitTimeoutMilliseconds < 0)
                        {
                            DebugLog.PutLog($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} タスク終了を無限に待機。{data.TaskName}");
                            data.Task.Wait();
                        }
                        else
                        {
                            DebugLog.PutLog($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} タスク終了を{waitTimeoutMilliseconds}ms 待機。{data.TaskName}");
                            // A false result leaves the task running; it stays in the list and
                            // still counts as active.
                            if (data.Task.Wait(waitTimeoutMilliseconds) == false)
                            {
                                DebugLog.PutLog($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} タスク終了待ちでタイムアウト。{data.TaskName}", DebugLog.Division.Error);
                                retv = false;
                            }
                        }
                    }
                    catch (AggregateException e)
                    {
                        // Wait rethrows a faulted or cancelled task. That task has ended, so the
                        // remaining tasks are still waited on.
                        DebugLog.PutLog($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} タスクが例外で終了。{data.TaskName} {e.InnerException?.Message}", DebugLog.Division.Warning);
                    }

                    DebugLog.PutLog($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} タスクの終了を検知した。{data.TaskName}");
                }
            }
            catch (Exception e)
            {
                // Any other exception ends the loop early and returns retv as it stands at that
                // point.
                DebugLog.PutLog($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} 全タスクの終了待機で例外エラーが発生。 {e}", DebugLog.Division.Error);
            }

            return retv;
        }

        /// <summary>
        /// 実行中のタスクを登録済みか。
        /// </summary>
        /// <returns>true:実行中のタスクあり。 false:実行中のタスクなし。</returns>
        public bool IsActive()
        {
            lock (_lockObject)
            {
                // Returns false for an empty list.
                return _taskInformationItems.Any(elm => elm.IsEnable);
            }
        }

        /// <summary>
        /// 指定タスクが実行中か問い合わせる 
        /// </summary>
        /// <param name="taskName"></param>
        /// <returns></returns>
        public bool IsActive(string taskName)
        {
            lock (_lockObject)
            {
                // Names are compared exactly. Several live entries can share a name, and any one
                // of them makes this true.
                return _taskInformationItems.Any(n => n.IsEnable && n.TaskName == taskName);
            }
        }

        /// <summary>
        /// タスク格納クラス
        /// </summary>
        public class TaskInformation
        {
            /// <summary> タスクオブジェクト  </summary>
            public Task Task { get; set; }

            /// <summary> タスクの状態  </summary> 
            public bool IsEnable => !Task.IsCompleted;

            /// <summary> タスク名  </summary>
            public string TaskName { get; set; }

            /// <summary> キャンセルオブジェクト </summary>
            public CancellationTokenSource TokenSource { get; set; }

            /// <summary>
            /// Stores the references as given. IsEnable reflects the task's current state, so a
            /// task that ran to completion, faulted or was cancelled frees its entry for reuse by
            /// AddTask.
            /// </summary>
            public TaskInformation(Task task, string taskName, CancellationTokenSource tokenSource)
            {
                Task = task;
                TaskName = taskName;
                TokenSource = tokenSource;
            }
        }
    }

}
