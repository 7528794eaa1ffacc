/*
 * Cell that holds a list of plain key and value string pairs. Neither type raises change
 * notifications, and nothing prevents duplicate keys.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System.Collections.Generic;

    public class KeyValueCellViewModel
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class DictionaryCellViewModel : BaseCellViewModel
    {
        public List<KeyValueCellViewModel> Data { get; set; }
    }
}
