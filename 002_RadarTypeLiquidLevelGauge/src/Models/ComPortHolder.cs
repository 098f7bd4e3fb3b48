/*
 * Builds a numbered list of the serial port names found on the machine, for use as combo-box
 * choices, and maps between those numeric keys and port names. Create is the only way to get an
 * instance, and it reads the port names once. Ports added or removed later are not seen until a
 * new holder is created.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using WpfCommon.Models;

namespace RadarTypeLiquidLevelGauge.Models
{
    /// <summary>
    /// COMポートクラス
    /// </summary>
    class ComPortHolder
    {
        /// <summary>
        /// COMポートを取得
        /// </summary>
        public ComboBoxItemModel<long>[] ComPorts { get; }

        /// <summary>
        /// インスタンスを生成
        /// </summary>
        /// <param name="comPorts">COMポート</param>
        private ComPortHolder(ComboBoxItemModel<long>[] comPorts)
        {
            ComPorts = comPorts;
        }

        /// <summary>
        /// インスタンスを生成
        /// </summary>
        public static ComPortHolder Create()
        {
            // The port list is read and numbered here, once per holder.
            return new ComPortHolder(CreateComPorts());
        }

        #region コンストラク処理

        /// <summary>
        /// COMポートを作成
        /// </summary>
        private static ComboBoxItemModel<long>[] CreateComPorts()
        {
            // ポートリストを作成
            var list = new List<ComboBoxItemModel<long>>();

            // COMポートのキー
            var portKey = 1L;

            // COMポートを順に分解
            foreach (var port in SerialPort.GetPortNames().OrderBy(n => n))
            {
                // Keys count up from 1 in sorted text order, so "COM10" sorts before "COM2" and
                // gets the lower key. For example, COM1, COM10 and COM2 get 1, 2 and 3.
                list.Add(new ComboBoxItemModel<long>(portKey++, port));
            }

            // 配列にして返却
            return list.ToArray();
        }
        #endregion

        #region COMポート取得処理

        /// <summary>
        /// COMポートを取得
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns></returns>
        public string GetPortName(long key)
        {
            // Returns null when no port has the key, for example 0 or any key above the number of
            // ports.
            return ComPorts.FirstOrDefault(cp => cp.ComboBoxId == key)?.ComboBoxName;
        }
        #endregion

        #region COMポートキー取得処理

        /// <summary>
        /// ポートキーを取得
        /// </summary>
        /// <param name="portName">ポート名</param>
        /// <returns></returns>
        public long? GetKey(string portName)
        {
            // The name match is exact and case-sensitive, so "com1" does not find "COM1"; an
            // unknown name gives null.
            return ComPorts.FirstOrDefault(cp => cp.ComboBoxName == portName)?.ComboBoxId;
        }
        #endregion
    }
}
