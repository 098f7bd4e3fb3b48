/*
 * Immutable combo box entry pairing an ID of any type with its display text.
 */
namespace WpfCommon.Models
{
    /// <summary>
    /// コンボボックスの項目（IDと表示名）
    /// </summary>
    public class ComboBoxItemModel<T>
    {
        public ComboBoxItemModel(T comboBoxId, string comboBoxName)
        {
            ComboBoxId = comboBoxId;
            ComboBoxName = comboBoxName;
        }

        public T ComboBoxId { get; }

        public string ComboBoxName { get; }
    }
}
