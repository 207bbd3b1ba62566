/*
 * Describes a signature form field: its name, page, two corner points and a string-to-string map
 * of custom properties. The map is private and reached only through SetProperty, GetProperty,
 * HasProperty and RemoveProperty, which all first run IsDefaultProperty to refuse reserved keys.
 * The copy constructor goes through the same checked path when it copies properties. Size is
 * derived from the corner points each time it is read.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace Ralnoria.Pal.Precomputed
{
    public class SignatureField
    {
        /// <summary>
        /// Empty, so IsDefaultProperty returns true only for a null or empty key.
        /// </summary>
        public static readonly string[] DefaultProperties = { };

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _NameField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _PositionPageField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PointD _PositionUpperRightField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PointD _PositionLowerLeftField;

        /// <summary>
        /// Uses the dictionary's default comparer, so keys are matched case-sensitively unless a
        /// caller asks to ignore case.
        /// </summary>
        private readonly Dictionary<string, string> _Properties = new Dictionary<string, string>();

        public SignatureField()
        {
        }

        /// <summary>
        /// A null template leaves an empty field; otherwise properties are copied one by one
        /// through SetProperty, which applies the same key checks as any other caller.
        /// </summary>
        public SignatureField(SignatureField template)
        {
            if (template != null)
            {
                Name = template.Name;
                PositionPage = template.PositionPage;
                PositionLowerLeft = template.PositionLowerLeft;
                PositionUpperRight = template.PositionUpperRight;

                foreach (string k in template.PropertyNames)
                {
                    SetProperty(k, template.GetProperty(k));
                }
            }
        }

        /// <summary>
        /// A live view of the dictionary's keys, so it reflects later changes and must not be
        /// enumerated while properties are added or removed.
        /// </summary>
        public Dictionary<string, string>.KeyCollection PropertyNames { get { return _Properties.Keys; } }

        public int PropertyCount { get { return _Properties.Keys.Count; } }

        public string Name
        {
            get { return _NameField; }
            set { _NameField = value; }
        }

        public int PositionPage
        {
            get { return _PositionPageField; }
            set { _PositionPageField = value; }
        }

        public PointD PositionUpperRight
        {
            get { return _PositionUpperRightField; }
            set { _PositionUpperRightField = value; }
        }

        public PointD PositionLowerLeft
        {
            get { return _PositionLowerLeftField; }
            set { _PositionLowerLeftField = value; }
        }

        /// <summary>
        /// Corner order does not matter because each side uses max minus min. Example: upper right
        /// (100, 50) and lower left (20, 10) give width 80 and height 40, and swapping the two
        /// points gives the same size.
        /// </summary>
        public SizeD Size {
            get {
                return new SizeD(getWidth(), getHeight());
            }
        }

        private double getWidth()
        {
            return Math.Max(PositionUpperRight.X, PositionLowerLeft.X) - Math.Min(PositionUpperRight.X, PositionLowerLeft.X);
        }

        private double getHeight()
        {
            return Math.Max(PositionUpperRight.Y, PositionLowerLeft.Y) - Math.Min(PositionUpperRight.Y, PositionLowerLeft.Y);
        }


        /// <summary>
        /// Null and empty keys count as default, so every property method refuses them or, for
        /// HasProperty, answers true.
        /// </summary>
        public static bool IsDefaultProperty(string key)
        {

            if (string.IsNullOrEmpty(key))
            {
                return true;
            }

            foreach (string defaultKey in DefaultProperties)
            {
                if (key.Equals(defaultKey, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a new key or overwrites an existing one; a null value is stored as an empty string,
        /// so GetProperty never returns null.
        /// </summary>
        public void SetProperty(string key, string value)
        {
            if (IsDefaultProperty(key))
            {
                throw new ArgumentException("On the signature field cannot set a default property", "key");
            }

            if (!_Properties.ContainsKey(key))
            {
                _Properties.Add(key, value ?? string.Empty);
            }
            else
            {
                _Properties[key] = value ?? string.Empty;
            }
        }

        public bool HasProperty(string key)
        {
            bool hasValue = HasProperty(key, false);
            return hasValue;
        }

        /// <summary>
        /// Returns true for a null or empty key without looking at the dictionary.
        /// </summary>
        public bool HasProperty(string key, bool ignoreCase)
        {
            string value;
            if (IsDefaultProperty(key))
            {
                return true;
            }
            bool hasValue = checkKey(key, ignoreCase,out value);
            return hasValue;
        }


        /// <summary>
        /// Reports through value the stored value when the key exists, and null when it does not.
        /// </summary>
        private bool checkKey(string key, bool ignoreCase, out string value)
        {
            bool hasValue = false;
            value = null;
            key = FindStoredKey(key, ignoreCase);
            if (_Properties.ContainsKey(key))
            {
                hasValue = true;
                value = _Properties[key];
            }
            return hasValue;
        }

        /// <summary>
        /// With ignoreCase, a key not stored as given becomes the stored key that matches it
        /// ignoring case, when there is one; otherwise the key comes back as it is.
        /// </summary>
        private string FindStoredKey(string key, bool ignoreCase)
        {
            if (ignoreCase && !_Properties.ContainsKey(key))
            {
                key = _Properties.Keys.FirstOrDefault(k => k.Equals(key, StringComparison.InvariantCultureIgnoreCase)) ?? key;
            }
            return key;
        }

        public string GetProperty(string key)
        {
            string propertyvalue = GetProperty(key, false);
            return propertyvalue;
        }

        /// <summary>
        /// Throws for a missing key instead of returning null, so callers that are unsure should
        /// ask HasProperty first.
        /// </summary>
        public string GetProperty(string key, bool ignoreCase)
        {
            if (IsDefaultProperty(key))
            {
                throw new ArgumentException("Cannot return a default key", "key");
            }
            string value;
            if (!checkKey(key, ignoreCase,out value))
            {
                throw new ArgumentException("This key does not exist", "key");
            }

            return value;
        }

        public void RemoveProperty(string key)
        {
            RemoveProperty(key, false);
        }

        public void RemoveProperty(string key, bool ignoreCase)
        {
            if (IsDefaultProperty(key))
            {
                throw new ArgumentException("Cannot remove a default key", "key");
            }

            key = FindStoredKey(key, ignoreCase);

            // A missing key is ignored without error.
            if (_Properties.ContainsKey(key))
            {
                _Properties.Remove(key);
            }
        }
    }
}
