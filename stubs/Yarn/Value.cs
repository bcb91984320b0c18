// Stand-in for Yarn Spinner: Yarn.Value, a dialogue variable's value (number, string, bool or null) and its conversions.
using System.Globalization;

namespace Yarn
{
    public class Value
    {
        internal enum Type { Number, String, Bool, Null }

        public static readonly Value NULL = new Value((string)null);

        internal readonly Type type;
        readonly float number;
        readonly string text;
        readonly bool flag;

        public Value(float value) { type = Type.Number; number = value; }
        public Value(bool value) { type = Type.Bool; flag = value; }
        public Value(string value) { type = value == null ? Type.Null : Type.String; text = value; }

        public float AsNumber
        {
            get
            {
                switch (type)
                {
                    case Type.Number: return number;
                    case Type.Bool: return flag ? 1f : 0f;
                    case Type.String: return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;
                    default: return 0f;
                }
            }
        }

        public bool AsBool
        {
            get
            {
                switch (type)
                {
                    case Type.Number: return !float.IsNaN(number) && number != 0f;
                    case Type.Bool: return flag;
                    case Type.String: return !string.IsNullOrEmpty(text);
                    default: return false;
                }
            }
        }

        public string AsString
        {
            get
            {
                switch (type)
                {
                    case Type.Number: return number.ToString(CultureInfo.InvariantCulture);
                    case Type.Bool: return flag.ToString();
                    case Type.String: return text;
                    default: return "null";
                }
            }
        }

        /// <summary>Equality as the dialogue's "==" reads it: by the left value's type.</summary>
        internal bool EqualTo(Value other)
        {
            switch (type)
            {
                case Type.Number: return AsNumber == other.AsNumber;
                case Type.String: return AsString == other.AsString;
                case Type.Bool: return AsBool == other.AsBool;
                default: return other.type == Type.Null || !other.AsBool;
            }
        }

        public override string ToString() => AsString;
    }
}
