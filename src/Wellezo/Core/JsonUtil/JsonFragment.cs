using System.Globalization;
using System.Text;

namespace Wellezo.Core.JsonUtil
{
    /// <summary>
    /// A piece of JSON text written step by step. It need not be a whole value: a track call is a
    /// run of members ("a":1,"b":"x") that Write(JsonFragment) later splices into an open object.
    /// Commas are put in as needed. Two fragments are equal when their text is.
    /// </summary>
    public class JsonFragment
    {
        private readonly StringBuilder sb = new StringBuilder();
        private bool needsComma;
        private bool afterKey;

        public void ObjectBegin()
        {
            BeginValue();
            sb.Append('{');
            needsComma = false;
        }

        public void ObjectEnd()
        {
            sb.Append('}');
            needsComma = true;
        }

        public void ArrayBegin()
        {
            BeginValue();
            sb.Append('[');
            needsComma = false;
        }

        public void ArrayEnd()
        {
            sb.Append(']');
            needsComma = true;
        }

        public void ObjectKey(string key)
        {
            BeginValue();
            Json.WriteString(sb, key);
            sb.Append(':');
            afterKey = true;
        }

        public void Put(string key, string value)
        {
            ObjectKey(key);
            Write(value);
        }

        public void Put(string key, long value)
        {
            ObjectKey(key);
            Raw(value.ToString(CultureInfo.InvariantCulture));
        }

        public void Put(string key, double value)
        {
            ObjectKey(key);
            Raw(value.ToString("R", CultureInfo.InvariantCulture));
        }

        public void Put(string key, bool value)
        {
            ObjectKey(key);
            Raw(value ? "true" : "false");
        }

        public void Write(string value)
        {
            BeginValue();
            if (value == null)
            {
                sb.Append("null");
            }
            else
            {
                Json.WriteString(sb, value);
            }
            needsComma = true;
        }

        /// <summary>
        /// Splices the other fragment's text in at this point.
        /// </summary>
        public void Write(JsonFragment fragment)
        {
            WriteSerialized(fragment.ToString());
        }

        /// <summary>
        /// Splices JSON text as it is, e.g. a fragment stored by SerializeData.
        /// </summary>
        public void WriteSerialized(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            Raw(json);
        }

        private void Raw(string json)
        {
            BeginValue();
            sb.Append(json);
            needsComma = true;
        }

        private void BeginValue()
        {
            if (afterKey)
            {
                afterKey = false;
            }
            else if (needsComma)
            {
                sb.Append(',');
            }
        }

        public override string ToString()
        {
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            JsonFragment other = obj as JsonFragment;
            return other != null && ToString() == other.ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
