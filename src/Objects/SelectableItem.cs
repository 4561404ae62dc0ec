/*
 * Pairs a value with whether it is currently selected, as returned by the template's user-group
 * and data-source lookups.
 */
namespace evrilix.ReportServer.ClientApi.Objects
{
    public class SelectableItem<T>
    {

        public T Value { get; private set; }
        public bool IsSelected { get; private set; }

        internal SelectableItem(T value, bool isSelected)
        {
            this.Value = value;
            this.IsSelected = isSelected;
        }
    }
}
