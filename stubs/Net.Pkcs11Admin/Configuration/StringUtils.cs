// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using System;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;

namespace Net.Pkcs11Admin.Configuration
{
    public static class StringUtils
    {
        /// <summary>
        /// Makes an attribute of the given type from a default value written as in ClassAttribute.CreateDefaultValue.
        /// </summary>
        public static IObjectAttribute GetDefaultAttribute(ulong type, string defaultValue)
        {
            IObjectAttributeFactory factory = Pkcs11Admin.Factories.ObjectAttributeFactory;
            if (defaultValue == null)
                return factory.Create(type);

            int colon = defaultValue.IndexOf(':');
            string kind = (colon < 0) ? defaultValue : defaultValue.Substring(0, colon);
            string text = (colon < 0) ? "" : defaultValue.Substring(colon + 1);
            switch (kind.ToUpperInvariant())
            {
                case "ULONG":
                    return factory.Create(type, Convert.ToUInt64(text));
                case "BOOL":
                    return factory.Create(type, bool.Parse(text));
                case "STRING":
                    return factory.Create(type, text);
                case "BYTES":
                    return factory.Create(type, HexToBytes(text));
                default:
                    throw new FormatException("Unknown default value of attribute: " + defaultValue);
            }
        }

        /// <summary>
        /// Gives the attribute's constant name ("CKA_TOKEN") and its value as text
        /// ("True", "CKO_DATA", the string, or the bytes in hex).
        /// </summary>
        public static void GetAttributeNameAndValue(IObjectAttribute objectAttribute, out string name, out string value)
        {
            if (objectAttribute == null)
                throw new ArgumentNullException("objectAttribute");

            name = ConstantName(typeof(CKA), objectAttribute.Type) ?? "Unknown (" + objectAttribute.Type + ")";

            if (objectAttribute.CannotBeRead)
            {
                value = "<unextractable>";
                return;
            }
            switch ((CKA)objectAttribute.Type)
            {
                case CKA.CKA_CLASS:
                    ulong cko = objectAttribute.GetValueAsUlong();
                    value = ConstantName(typeof(CKO), cko) ?? cko.ToString();
                    break;
                case CKA.CKA_TOKEN:
                case CKA.CKA_PRIVATE:
                case CKA.CKA_MODIFIABLE:
                    value = objectAttribute.GetValueAsBool().ToString();
                    break;
                case CKA.CKA_LABEL:
                case CKA.CKA_APPLICATION:
                    value = objectAttribute.GetValueAsString();
                    break;
                default:
                    byte[] bytes = objectAttribute.GetValueAsByteArray();
                    value = (bytes == null) ? null : BitConverter.ToString(bytes).Replace('-', ' ');
                    break;
            }
        }

        // The CK* enums of Pkcs11Interop are uint based.
        private static string ConstantName(Type enumType, ulong value)
        {
            if (value > uint.MaxValue)
                return null;
            return Enum.GetName(enumType, (uint)value);
        }

        private static byte[] HexToBytes(string hex)
        {
            hex = hex.Replace(" ", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }
    }
}
