/*
 * Reads typed values from XML attributes and child elements, falling back to a default when the
 * node or item is missing, and writes child elements. The attribute readers use Parse, so they
 * throw on malformed text. The child readers use TryParse or catch the failure instead. Numbers
 * use the invariant culture, so a period is the decimal separator on every machine. PutChildEnum
 * writes lowercase names, which GetChildEnum reads back because it ignores case.
 */
using System.Xml;
using System.Globalization;
using System;

public static class XMLHelper
{
    /// <summary>
    /// Throws when the attribute exists but is not an in-range integer: FormatException for "12.5",
    /// OverflowException for "3000000000".
    /// </summary>
    public static int GetAttributeInt(XmlNode node, string name, int defaultValue = 0)
    {
        if (node != null && node.Attributes[name] != null)
        {
            return int.Parse(node.Attributes[name].Value, CultureInfo.InvariantCulture);
        }

        return defaultValue;
    }

    public static float GetAttributeFloat(XmlNode node, string name, float defaultValue = 0)
    {
        if (node != null && node.Attributes[name] != null)
        {
            return float.Parse(node.Attributes[name].Value, CultureInfo.InvariantCulture);
        }

        return defaultValue;
    }

    /// <summary>
    /// Returns the raw value, which can be empty; the default applies only when the attribute is
    /// absent.
    /// </summary>
    public static string GetAttributeString(XmlNode node, string name, string defaultValue = "")
    {
        if (node != null && node.Attributes[name] != null)
        {
            return node.Attributes[name].Value;
        }

        return defaultValue;
    }

    /// <summary>
    /// bool.Parse accepts only true or false, in any case and with surrounding whitespace; other
    /// text such as 1 throws.
    /// </summary>
    public static bool GetAttributeBool(XmlNode node, string name, bool defaultValue = false)
    {
        if (node != null && node.Attributes[name] != null)
        {
            return bool.Parse(node.Attributes[name].Value);
        }

        return defaultValue;
    }

    /// <summary>
    /// NumberStyles.Any allows thousands separators and signs, so "1,000" yields 1000. Unparseable
    /// text yields 0, because TryParse sets its out value to 0 on failure; defaultValue covers only
    /// a missing child.
    /// </summary>
    public static int GetChildInt(XmlNode node, string name, int defaultValue = 0)
    {
        if (node != null)
        {
            XmlNode childNode = null;
	        if ((childNode = node.SelectSingleNode(name)) != null)
	        {
                int value = defaultValue;
                int.TryParse(childNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
                return value;
	        }
        }

        return defaultValue;
    }

    /// <summary>
    /// Follows the same rules as GetChildInt, with a 64-bit range.
    /// </summary>
    public static long GetChildLong(XmlNode node, string name, long defaultValue = 0)
    {
        if (node != null)
        {
            XmlNode childNode = null;
	        if ((childNode = node.SelectSingleNode(name)) != null)
	        {
                long value = defaultValue;
                long.TryParse(childNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
                return value;
	        }
        }

        return defaultValue;
    }

    /// <summary>
    /// The enum check runs first, so a non-enum T throws even when node is null. Names match
    /// ignoring case, and text that fails to parse returns defaultValue.
    /// </summary>
    public static T GetChildEnum<T>(XmlNode node, string name, T defaultValue = default(T)) where T:struct, IConvertible
    {
        if( !typeof(T).IsEnum )
        {
            throw new System.ArgumentException("Type T must be an enum!");
        }

        if (node != null)
        {
            XmlNode childNode = null;
            if ((childNode = node.SelectSingleNode(name)) != null)
            {
                try
                {
                    T value = (T)Enum.Parse(typeof(T), childNode.InnerText, true);
                    return value;
                }
                catch
                {
                    return defaultValue;
                }
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Unparseable text yields 0, as in GetChildInt, and NumberStyles.Any also accepts exponents
    /// such as "1e3".
    /// </summary>
    public static float GetChildFloat(XmlNode node, string name, float defaultValue = 0)
    {
        if (node != null)
        {
            XmlNode childNode = null;
            if ((childNode = node.SelectSingleNode(name)) != null)
            {
                float value = defaultValue;
                float.TryParse(childNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
                return value;
            }
        }

        return defaultValue;
    }

    public static string GetChildString(XmlNode node, string name, string defaultValue = "")
    {
        if (node != null)
        {
            XmlNode childNode = null;
            if ((childNode = node.SelectSingleNode(name)) != null)
            {
                return childNode.InnerText;
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Unparseable text yields false, since TryParse sets its out value to false; defaultValue
    /// covers only a missing child.
    /// </summary>
    public static bool GetChildBool(XmlNode node, string name, bool defaultValue = false)
    {
        if (node != null)
        {
            XmlNode childNode = null;
	        if ((childNode = node.SelectSingleNode(name)) != null)
	        {
                bool value = defaultValue;
                bool.TryParse(childNode.InnerText, out value);
                return value;
	        }
        }

        return defaultValue;
    }

    /// <summary>
    /// A null obj still writes an empty element, so readers find the child with empty text;
    /// GetChildInt would then return 0.
    /// </summary>
    public static void PutChildObject(XmlTextWriter writer, string nodeName, object obj)
    {
        writer.WriteStartElement( nodeName );
        if( obj != null )
        {
            writer.WriteValue( obj );
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the member name in lowercase invariant form, so Launching becomes launching.
    /// </summary>
    public static void PutChildEnum(XmlTextWriter writer, string nodeName, Enum obj)
    {
        writer.WriteStartElement(nodeName);
        if (obj != null)
        {
            writer.WriteValue(obj.ToString().ToLowerInvariant());
        }
        writer.WriteEndElement();
    }
}
