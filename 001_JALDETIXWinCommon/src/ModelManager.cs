/*
 * Holds one shared instance of each model type T for the whole process and hands out deep copies
 * of it under a per-type Mutex. It persists that instance as XML through XmlController<T>.
 * ModelMangers.Init must be called with every model type before any ModelManager<T> is
 * constructed. The constructor looks up its Mutex there, and the dictionary lookup throws for a
 * type that was not registered. A shared update counter lets each ModelManager instance ask
 * whether the model changed since it last checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace JALDETIX.Win.Common
{
    public static class ModelMangers
    {
        private static Dictionary<Type, Mutex> _mutexMap = new Dictionary<Type, Mutex>();
        public static bool Init(List<Type> typeList)
        {
            var isSuccess = true;
            // Replaces the whole map, so mutexes from an earlier Init are no longer reachable
            // through GetMutex.
            _mutexMap = new Dictionary<Type, Mutex>();
            try
            {
                foreach (var tp in typeList)
                {
                    _mutexMap[tp] = new Mutex();
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                DebugLog.PutLog(ex.ToString(), DebugLog.Division.Error);
            }

            return isSuccess;
        }

        public static void Final()
        {
            var notNullItems = from pair in _mutexMap
                where pair.Value != null
                select pair;

            foreach (var pair in notNullItems)
            {
                // The map is not cleared, so GetMutex still returns these closed mutexes
                // afterwards.
                pair.Value.Close();
            }
        }

        public static Mutex GetMutex(Type tp)
        {
            return _mutexMap[tp];
        }
    }

    /// <summary>
    /// 汎用モデルのシリアライズを管理する
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ModelManager<T> where T : class, IDeepCopyable<T>, new()
    {
        /// <summary>
        /// This counter is static, so there is one per closed type T, shared by every instance just
        /// as _data is. Each instance keeps in _updateCounterPre the value it last saw.
        /// </summary>
        private static uint _updateCounter;
        private uint _updateCounterPre;

        /// <summary>
        /// A relative path, resolved against the current directory.
        /// </summary>
        public string SerializeDirectory { get; set; } = @"..\Serialize";

        /// <summary>
        /// モデル
        /// </summary>
        private static T _data;

        /// <summary>
        /// データの排他用
        /// </summary>
        private readonly Mutex _dataExcMutex;
        
        public ModelManager()
        {
            _dataExcMutex = ModelMangers.GetMutex(typeof(T));
            // Starting from the current counter means a new instance reports no update until the
            // next Set.
            _updateCounterPre = _updateCounter;

            // Load reads the file only when no instance for this T has set the data yet.
            Load();
        }

        /// <summary>
        /// Returns true once per change: the first call after a Set reports it and records the
        /// counter, so later calls return false until another Set.
        /// </summary>
        public bool IsUpdate()
        {
            var isUp = false;
            
            _dataExcMutex.WaitOne();
            if (_updateCounter != _updateCounterPre)
            {
                isUp = true;
            }
            _updateCounterPre = _updateCounter;
            _dataExcMutex.ReleaseMutex();

            return isUp;
        }

        /// <summary>
        /// isWaitMutex false is for a caller that already holds the mutex from Get(isReleaseMutex:
        /// false); the finally block releases it either way, which ends that hold. preSync marks
        /// the change as already seen by this instance, so this instance's own IsUpdate does not
        /// report it.
        /// </summary>
        public void Set(T data, bool isWaitMutex = true, bool isReferenceCopy = false, bool preSync = false)
        {
            if (isWaitMutex)
            {
                _dataExcMutex.WaitOne();
            }
            
            try
            {
                // With isReferenceCopy true the caller's object itself is stored, so later changes
                // to it alter the shared model without advancing the counter.
                _data = isReferenceCopy ? data :  data.DeepCopy();

                // Wraps explicitly: after uint.MaxValue the counter goes to 0, which still differs
                // from what other instances last saw.
                if (_updateCounter == uint.MaxValue)
                    _updateCounter = 0;
                else
                    _updateCounter++;

                if (preSync)
                {
                    _updateCounterPre = _updateCounter;
                }
            }
            catch (Exception ex)
            {
                DebugLog.PutLog(ex.ToString(), DebugLog.Division.Error);
            }
            finally
            {
                _dataExcMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// With isReleaseMutex false, the mutex stays held after return. That suits a
        /// read-modify-write that ends with Set(..., isWaitMutex: false) or with Release. If
        /// DeepCopy throws, the error is logged and null is returned.
        /// </summary>
        public T Get(bool isReleaseMutex = true, bool isReferenceCopy = false)
        {
            _dataExcMutex.WaitOne();

            T item = null;
            
            try
            {
                item = isReferenceCopy ? _data : _data.DeepCopy();
            }
            catch (Exception ex)
            {
                DebugLog.PutLog(ex.ToString(), DebugLog.Division.Error);
            }
            finally
            {
                if (isReleaseMutex)
                {
                    _dataExcMutex.ReleaseMutex();
                }
            }

            return item;
        }

        public void Release()
        {
            _dataExcMutex.ReleaseMutex();
        }
        
        public void Save()
        {
            _dataExcMutex.WaitOne();
            try
            {
                if (!Directory.Exists(SerializeDirectory))
                    Directory.CreateDirectory(SerializeDirectory);
                // The file is named after the data's full type name plus ".xml", inside
                // SerializeDirectory.
                var filePath = SerializeDirectory + @"\" + _data.GetType().FullName + ".xml";
                var xmlController = new XmlController<T>();
                xmlController.Write(filePath, _data);
            }
            catch (Exception ex)
            {
                DebugLog.PutLog(ex.ToString(), DebugLog.Division.Error);
            }
            finally
            {
                _dataExcMutex.ReleaseMutex();
            }
        }

        public void Load()
        {
            _dataExcMutex.WaitOne();
            try
            {
                // Skipped when _data is already set, so only the first Load for a type reads the
                // file. If the file is missing or reads as null, a new T is used.
                if (_data == null)
                {
                    var filePath = SerializeDirectory + @"\" + typeof(T).FullName + ".xml";
                    if (File.Exists(filePath))
                    {
                        var xmlController = new XmlController<T>();
                        _data = xmlController.Read(filePath);
                    }

                    if (_data == null)
                    {
                        _data = new T();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.PutLog(ex.ToString(), DebugLog.Division.Error);
            }
            finally
            {
                _dataExcMutex.ReleaseMutex();
            }
        }
        
        public void Load(string savePath)
        {
            _dataExcMutex.WaitOne();
            try
            {
                var filePath = Path.Combine(savePath, typeof(T).FullName + ".xml");
                // Writes the resolved full path to the console.
                Console.WriteLine(Path.GetFullPath(filePath));
                // Unlike Load(), this reads whenever the file exists and replaces data set
                // earlier. When the file is missing the current data stays, and a new T is created
                // only if there is none yet.
                if (File.Exists(filePath))
                {
                    var xmlController = new XmlController<T>();
                    _data = xmlController.Read(filePath);
                }

                if (_data == null)
                {
                    _data = new T();
                }
            }
            catch (Exception ex)
            {
                DebugLog.PutLog(ex.ToString(), DebugLog.Division.Error);
            }
            finally
            {
                _dataExcMutex.ReleaseMutex();
            }
        }

    }
}
