namespace Wellezo.Core.Util
{
    /// <summary>
    /// A box for a value that a coroutine hands back to its caller, since an iterator can't have
    /// out parameters.
    /// </summary>
    public class Ref<T>
    {
        public Ref()
        {
        }

        public Ref(T value)
        {
            Value = value;
        }

        private T value;

        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
                IsSet = true;
            }
        }

        /// <summary>
        /// Whether a value was given, null included.
        /// </summary>
        public bool IsSet { get; private set; }
    }
}
