namespace Garlatix.Plus.UI
{
    /// <summary>
    /// Combo box entry for a value; the box shows the text GetText gives for it.
    /// </summary>
    public abstract class ComboBoxItem<T>
    {
        public T Value { get; private set; }

        public string Text
        {
            get { return GetText(Value); }
        }

        protected ComboBoxItem(T value)
        {
            Value = value;
        }

        protected abstract string GetText(T value);

        public override string ToString()
        {
            return Text;
        }
    }
}
