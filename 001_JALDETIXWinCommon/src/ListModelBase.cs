/*
 * Keeps a list of records in memory and persists it to a delimited text file with a header row of
 * column titles and CRLF line ends; the delimiter is a tab by default. Derived classes supply the
 * column titles and convert a record to and from its columns. A per-instance Mutex guards the
 * list. When editing is allowed, the class keeps a deep-copied snapshot of the list as last loaded
 * or saved, and SaveToTsv(bool, ...) compares against it to skip writing when nothing changed.
 * Loading and saving can also be handed to caller-supplied functions, which update the same list
 * and snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace JALDETIX.Win.Common
{
    public abstract class ListModelBase<T> where T : IDeepCopyable<T>
    {
        private const string FileReturnCode = "\r\n"; //ファイル出力時の改行コード

        private readonly string _fileRecordDivision;
        private readonly string[] _fileRecordDivisionArray;

        /// <summary>
        /// Encoding.UTF8 writes a byte-order mark when saving, and StreamReader detects it when
        /// loading.
        /// </summary>
        private readonly Encoding _fileEncoding = Encoding.UTF8; //ファイルのエンコード

        private readonly string[] _fileReturnCodeArray = { FileReturnCode };

        /// <summary>
        /// The mutex is unnamed, so it only orders threads in this process, and the thread that
        /// took it must release it.
        /// </summary>
        private readonly Mutex _mutex = new Mutex();


        private readonly string _filePath;
        private List<T> _originalItems = new List<T>(); //編集用にファイルロード時のデータのコピー
        private List<T> _items = new List<T>(); //コントローラ処理などで使用するデータ

        public string FilePath => _filePath; //ファイルのフルパス
        

        /// <summary>
        /// When this is false, no snapshot is kept and EqualsOriginalItems throws.
        /// </summary>
        protected bool AllowEdit { get; }

        /// <summary>
        /// ファイルロード時に相関チェックをする場合は継承したクラスでオーバーライドする
        /// </summary>
        /// <param name="items"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        protected virtual bool IsOkCorrelation(T[] items, out string errorMessage)
        {
            // Called once after all rows are parsed. The default accepts any list. Returning false
            // makes LoadFromTsv fail with errorMessage and leaves the current list unchanged.
            errorMessage = string.Empty;

            return true;
        }

        /// <summary>
        /// itemの比較を行う際にオーバーライドしてください。
        /// 設定ファイルの番号を比較するなど
        /// </summary>
        /// <param name="item1"></param>
        /// <param name="item2"></param>
        /// <returns></returns>
        protected virtual bool EqualsKey(T item1, T item2) => true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="filePath">保存するフルパス</param>
        /// <param name="allowEdit">編集を許可するか</param>
        /// <param name="fileEncoding">ファイルのエンコード未設定の場合はUTF8</param>
        /// <param name="fileRecordDivision">設定ファイルの区切り文字</param>
        protected ListModelBase(string filePath, bool allowEdit, Encoding fileEncoding = null, string fileRecordDivision = "\t")
        {
            _filePath = filePath;
            AllowEdit = allowEdit;
            if (fileEncoding != null)
            {
                _fileEncoding = fileEncoding;
            }

            _fileRecordDivision = fileRecordDivision;
            _fileRecordDivisionArray = new[] { _fileRecordDivision };
        }

        public void SetItems(List<T> items)
        {
            // The list is stored by reference, not copied, so changes the caller makes to it later
            // show in this model. Null is rejected before the lock is taken.
            if (items == null) throw new Exception("プログラムエラー。項目リストにnullは設定できません。_filePath=" + _filePath);

            _mutex.WaitOne();
            try
            {
                _items = items;
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public List<T> DeepCopy()
        {
            _mutex.WaitOne();

            try
            {
                // Each element's own DeepCopy is used, so changes to the returned list do not
                // reach the model.
                return _items.Select(n => n.DeepCopy()).ToList();
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public T[] GetItems()
        {
            _mutex.WaitOne();

            try
            {
                // The array is new, but its elements are the same objects as in the list, so
                // changing one changes the model's record.
                return _items.ToArray();
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }


        public bool EqualsOriginalItems()
        {
            // Reads the _items reference without the lock; the overload takes the lock for the
            // comparison itself.
            return EqualsOriginalItems(_items);
        }

        /// <summary>
        /// Compares records position by position with EqualsValue, so the same records in a
        /// different order count as changed. Two nulls at the same index count as equal, and a null
        /// against a record counts as different.
        /// </summary>
        public bool EqualsOriginalItems(List<T> items)
        {
            if(!AllowEdit)
            {
                throw new Exception("編集を許可してない場合、EqualsOriginalItemsメソッドを使用できません。");
            }

            _mutex.WaitOne();

            try
            {
                if (_originalItems.Count != items.Count)
                {
                    return false;
                }

                var index = 0;
                foreach (var target in items)
                {
                    //nullの場合は除外
                    if (target == null)
                    {
                        if (_originalItems[index] == null)
                        {
                            index++;
                            continue;
                        }

                        return false;
                    }

                    if (_originalItems[index] == null)
                    {
                        return false;
                    }

                    if (!target.EqualsValue(_originalItems[index]))
                    {
                        return false;
                    }

                    index++;
                }
            }
            finally
            {
                _mutex.ReleaseMutex();
            }

            return true;
        }

        public bool LoadFromTsv(out string errorMessage)
        {
            var isLoad = true;
            var errorList = new List<string>();
            _mutex.WaitOne();
            try
            {
                var items = new List<T>();
                if (File.Exists(_filePath))
                {
                    string loadStr;
                    using (var stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var sr = new StreamReader(stream, _fileEncoding))
                        {
                            loadStr = sr.ReadToEnd();
                        }
                    }

                    // Splits only on CRLF and drops empty lines, so blank lines and a trailing
                    // line end are ignored. The first remaining row is taken as the header and is
                    // never parsed.
                    var rows = loadStr.Split(_fileReturnCodeArray, StringSplitOptions.RemoveEmptyEntries);

                    var isHeaderSkipped = false;
                    foreach (var row in rows)
                    {
                        if (isHeaderSkipped == false)
                        {
                            isHeaderSkipped = true;
                            continue;
                        }

                        // StringSplitOptions.None keeps empty columns: "a\t\tb" gives three
                        // columns, the middle one empty.
                        var columns = row.Split(_fileRecordDivisionArray, StringSplitOptions.None);
                        if (TryParse(columns, out var item, out var em))
                        {
                            items.Add(item);
                        }
                        else
                        {
                            // A row that fails to parse is reported but does not stop the load.
                            // Later rows are still read, and the rows that parsed become the list
                            // even though the method returns false.
                            errorList.Add("パース失敗。行データ=" + row + " " + em);
                            isLoad = false;
                        }
                    }
                    
                    // A correlation failure returns before _items is replaced, so the previously
                    // loaded list stays in place; the finally block still releases the mutex.
                    if (!IsOkCorrelation(items.ToArray(), out var errMsg))
                    {
                        errorList.Add(errMsg);
                        errorMessage = string.Join(",", errorList);
                        return false;
                    }
                }

                // When the file does not exist, the list becomes empty and the method succeeds.
                _items = items;

                if (AllowEdit)
                {
                    _originalItems = _items.Select(n => n.DeepCopy()).ToList(); //ディープコピー
                }
            }
            catch (Exception er)
            {
                isLoad = false;
                errorList.Add($"{_filePath}のロードに失敗。{er}");
            }
            finally
            {
                _mutex.ReleaseMutex();
            }

            errorMessage = string.Join(",", errorList);

            return isLoad;
        }

        protected abstract bool TryParse(string[] columns, out T toItem, out string errorMessage);

        public bool LoadWithDelegate(LoadFunc func, out string errorMessage)
        {
            var isLoad = true;
            errorMessage = null;

            _mutex.WaitOne();
            try
            {
                // On failure the list is cleared rather than left as it was, and errorMessage is
                // whatever func gave.
                if (func(out var items, out errorMessage))
                {
                    _items = items;
                }
                else
                {
                    _items = new List<T>();
                    isLoad = false;
                }

                if (AllowEdit)
                {
                    _originalItems = _items.Select(n => n.DeepCopy()).ToList(); //ディープコピー
                }
            }
            catch (Exception er)
            {
                isLoad = false;
                errorMessage = $"ロードに失敗。{er}";
            }
            finally
            {
                _mutex.ReleaseMutex();
            }

            return isLoad;
        }

        /// <summary>
        /// ファイルへ書き込み
        /// </summary>
        /// <param name="forceSave"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool SaveToTsv(bool forceSave, out string errorMessage)
        {
            var isSaved = true;
            errorMessage = null;

            // When edits are allowed and nothing differs from the snapshot, the method returns
            // true without touching the file. With forceSave, or with AllowEdit false, it always
            // writes. The comparison takes the mutex itself, before the lock below.
            if (AllowEdit && !forceSave)
            {
                if (EqualsOriginalItems())
                {
                    return true;
                }
            }

            _mutex.WaitOne();
            try
            {
                var directoryName = Path.GetDirectoryName(_filePath);
                if (directoryName != null && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                var saveStr = new StringBuilder();
                // Writes the header first, then one row per record, each ending in CRLF. That is
                // the layout LoadFromTsv expects: it skips the first row and parses the rest.
                saveStr.Append(string.Join(_fileRecordDivision, ColumnTitles));
                saveStr.Append(FileReturnCode);

                foreach (var item in _items)
                {
                    saveStr.Append(string.Join(_fileRecordDivision, ToColumns(item)));
                    saveStr.Append(FileReturnCode);
                }

                // The false argument overwrites the whole file rather than appending.
                using (var sw = new StreamWriter(_filePath, false, _fileEncoding))
                {
                    sw.Write(saveStr.ToString());
                }

                if (AllowEdit)
                {
                    _originalItems = _items.Select(n => n.DeepCopy()).ToList(); //ディープコピー
                }
            }
            catch (Exception ex)
            {
                isSaved = false;
                errorMessage = $"{_filePath}の保存に失敗。{ex}";
            }
            finally
            {
                _mutex.ReleaseMutex();
            }

            return isSaved;
        }
        
        protected abstract string[] ToColumns(T item);

        protected abstract string[] ColumnTitles { get; }

        public delegate bool LoadFunc(out List<T> items, out string errorMessage);

        public delegate bool SaveFunc(List<T> items, out string errorMessage);

        /// <summary>
        /// ファイルへ書き込み
        /// </summary>
        /// <param name="func"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool SaveWithDelegate(SaveFunc func, out string errorMessage)
        {
            errorMessage = null;

            _mutex.WaitOne();
            try
            {
                if (!func(_items, out errorMessage))
                {
                    // func receives the live list, not a copy, while the lock is held. On failure
                    // the snapshot is left unchanged, so the items still count as unsaved.
                    DebugLog.PutLog("保存失敗。" + errorMessage, DebugLog.Division.Error);
                    return false;
                }

                if (AllowEdit)
                {
                    _originalItems = _items.Select(n => n.DeepCopy()).ToList(); //ディープコピー
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"保存に失敗。{ex}";
                return false;
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// ファイルへ書き込み
        /// </summary>
        /// <param name="data"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool SaveToTsv(T data, out string errorMessage)
        {
            var isSaved = true;
            errorMessage = null;

            _mutex.WaitOne();
            try
            {
                var directoryName = Path.GetDirectoryName(_filePath);
                if (directoryName != null && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                var saveStr = new StringBuilder();

                // The header is written only when the file is being created; an existing file gets
                // just the new row.
                if (!File.Exists(_filePath))
                {
                    saveStr.Append(string.Join(_fileRecordDivision, ColumnTitles));
                    saveStr.Append(FileReturnCode);
                }

                saveStr.Append(string.Join(_fileRecordDivision, ToColumns(data)));
                saveStr.Append(FileReturnCode);

                // The append flag is true exactly when the file exists, so a new file is created
                // and an existing one is extended.
                using (var sw = new StreamWriter(_filePath, File.Exists(_filePath), _fileEncoding))
                {
                    sw.Write(saveStr.ToString());
                }

                if (AllowEdit)
                {
                    // Only appends data to the file. _items is not updated; the snapshot gets the
                    // appended record so that it still matches the file and unsaved edits stay
                    // unsaved.
                    _originalItems.Add(data.DeepCopy()); //ディープコピー
                }
            }
            catch (Exception ex)
            {
                isSaved = false;
                errorMessage = $"{_filePath}の保存に失敗。{ex}";
            }
            finally
            {
                _mutex.ReleaseMutex();
            }

            return isSaved;
        }
    }
}
