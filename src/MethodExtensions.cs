using System;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;
using ZalleDex.Resources;
using ZalleDex.Interfaces;
using ZalleDex.Service.BusinessObjects;
using static ZalleDex.Helpers.Constants;
using SkiaSharp;

namespace ZalleDex
{
    /// <summary>
    /// Maps an enumeration member to a color, read back through ToColor and ToSKColor.
    /// </summary>
    public class DisplayColorAttribute : Attribute
    {
        /// <summary>
        /// Hols the DisplayColor
        /// </summary>
        public Color DisplayColor { get; set; }

        /// <summary>
        /// Represents a one to one converter of a enumeration and a color given as hex code or name.
        /// </summary>
        /// <param name="value">The hex code or the name of the color.</param>
        public DisplayColorAttribute(string value)
        {
            ColorTypeConverter colorConverter = new ColorTypeConverter();
            // A value containing "#" is parsed as hex. Any other value goes to the Xamarin.Forms
            // color converter as a color name.
            DisplayColor = value.Contains("#") ? Color.FromHex(value) : (Color)colorConverter.ConvertFromInvariantString(value);
        }

        /// <summary>
        /// Represents a one to one converter of a enumeration and a color.
        /// </summary>
        /// <param name="color">The color.</param>
        public DisplayColorAttribute(Color color)
        {
            DisplayColor = color;
        }

        /// <summary>
        /// Represents a one to one converter of a enumeration and the key of the RGB color resource.
        /// </summary>
        /// <param name="r">The red part of the RGB color code.</param>
        /// <param name="g">The green part of the RGB color code.</param>
        /// <param name="b">The blue part of the RGB color code.</param>
        public DisplayColorAttribute(int r, int g, int b)
        {
            DisplayColor = Color.FromRgb(r, g, b);
        }
    }

    /// <summary>
    /// Maps an enumeration member to an image, loaded from a file or from an embedded resource.
    /// </summary>
    public class ImageSourceAttribute : Attribute
    {
        /// <summary>
        /// Holds the image from the path.
        /// </summary>
        public ImageSource ImageSource { get; set; }

        /// <summary>
        /// Represents a one to one converter of a enumeration and the one of the images resources
        /// </summary>
        /// <param name="value">The path of the image in the resource</param>
        /// <param name="fromImageSource">The source the Image should come from</param>
        public ImageSourceAttribute(string value, FromImageSource fromImageSource)
        {
            // Any FromImageSource value other than FromFile is loaded as an embedded resource.
            if (fromImageSource == FromImageSource.FromFile)
                ImageSource = ImageSource.FromFile(value);
            else
                ImageSource = ImageSource.FromResource(value);
        }
    }

    /// <summary>
    /// Maps an enumeration member to a localized string from AppResources, read back through
    /// ToValue.
    /// </summary>
    public class ValueAttribute : Attribute
    {
        private readonly string _resourceKey;
        private readonly System.Resources.ResourceManager _resourceManager;

        /// <summary>
        /// Holds the value of the attribute
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Represents a one to one converter of a enumeration and the key of the E (Base resource) resource file.
        /// </summary>
        /// <param name="resourceKey">The key of the resource.</param>
        public ValueAttribute(string resourceKey)
        {
            _resourceManager = new System.Resources.ResourceManager(typeof(AppResources));
            _resourceKey = resourceKey;
            // The text is resolved once, when the attribute instance is built, using the culture
            // that ILocalize reports at that moment. A key with no entry falls back to the key
            // itself.
            Value = _resourceManager.GetString(_resourceKey, DependencyService.Get<ILocalize>().GetCurrentCultureInfo()) ?? _resourceKey;
        }
    }

    /// <summary>
    /// Maps an enumeration member to a localized type name from AppResources, read back through
    /// ToType.
    /// </summary>
    public class TypeAttribute : Attribute
    {
        private readonly string _resourceKey;
        private readonly System.Resources.ResourceManager _resourceManager;

        /// <summary>
        /// Holds the type of the attribute.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Represents a one to one converter of a enumeration and the key of the E (Base resource) resource file.
        /// </summary>
        /// <param name="resourceKey">The key of the resource.</param>
        public TypeAttribute(string resourceKey)
        {
            _resourceManager = new System.Resources.ResourceManager(typeof(AppResources));
            _resourceKey = resourceKey;
            // When the key is not found, the key itself is used as the text.
            Type = _resourceManager.GetString(_resourceKey, DependencyService.Get<ILocalize>().GetCurrentCultureInfo()) ?? _resourceKey;
        }
    }

    /// <summary>
    /// Maps an enumeration member to a localized description from AppResources, read back through
    /// ToDescription.
    /// </summary>
    public class DescriptionAttribute : Attribute
    {
        private readonly string _resourceKey;
        private readonly System.Resources.ResourceManager _resourceManager;

        /// <summary>
        /// Holds the description as string.
        /// </summary>
        public string Description { get; protected set; }

        /// <summary>
        /// Represents a one to one converter of a enumeration and the key of the E (Base resource) resource file.
        /// </summary>
        /// <param name="resourceKey">The key of the resource.</param>
        public DescriptionAttribute(string resourceKey)
        {
            _resourceManager = new System.Resources.ResourceManager(typeof(AppResources));
            _resourceKey = resourceKey;
            // When the key is not found, the key itself is used as the text.
            Description = _resourceManager.GetString(_resourceKey, DependencyService.Get<ILocalize>().GetCurrentCultureInfo()) ?? _resourceKey;
        }
    }

    /// <summary>
    /// Holds all the extensions for the delaing with the enum and objects.
    /// </summary>
    public static class MethodExtensions
    {
        /// <summary>
        /// Generic method which adds a key value pair to a dictionary.
        /// </summary>
        /// <typeparam name="T">The type of the key</typeparam>
        /// <typeparam name="U">The type of the value</typeparam>
        /// <param name="dic">The dictionary</param>
        /// <param name="key">The key</param>
        /// <param name="value">The value</param>
        public static void AddOrUpdate<T, U>(this Dictionary<T, U> dic, T key, U value)
        {
            // Adds the key if it is new, otherwise overwrites its value, so a duplicate key never
            // throws.
            if (dic.ContainsKey(key))
            {
                dic[key] = value;
            }
            else
            {
                dic.Add(key, value);
            }
        }

        /// <summary>
        /// Converts an enumeration to his description.
        /// </summary>
        /// <param name="value">The enum value on which this extension should work</param>
        /// <returns>The string representation of the description</returns>
        public static string ToDescription(this Enum value)
        {
            // Looks up the field named after the enum value. If the field has no
            // DescriptionAttribute, null is returned.
            var attributes = value.GetType().GetRuntimeField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
            if (attributes.Length == 0)
                return null;
            return attributes[0].Description;
        }

        /// <summary>
        /// Converts an enumeration to his image from the images resource folder.
        /// </summary>
        /// <param name="value">The enum value on which this extension should work.</param>
        /// <returns>The object which represents an image source.</returns>
        public static ImageSource ToImage(this Enum value)
        {
            // If the field has no ImageSourceAttribute, null is returned.
            var attributes = value.GetType().GetRuntimeField(value.ToString()).GetCustomAttributes(typeof(ImageSourceAttribute), false) as ImageSourceAttribute[];
            if (attributes.Length == 0)
                return null;
            return attributes[0].ImageSource;
        }

        /// <summary>
        /// Converts and enumeration to a color.
        /// </summary>
        /// <param name="value">The enum value on which this extension should work.</param>
        /// <returns>The color object.</returns>
        public static Color ToColor(this Enum value)
        {
            var attributes = value.GetType().GetRuntimeField(value.ToString()).GetCustomAttributes(typeof(DisplayColorAttribute), false) as DisplayColorAttribute[];
            // If the field has no DisplayColorAttribute, Color.Default is returned instead of
            // null.
            if (attributes.Length == 0)
                return Color.Default;
            return attributes[0].DisplayColor;
        }

        /// <summary>
        /// Converts and enumeration to a SKColor.
        /// </summary>
        /// <param name="value">The enum value on which this extension should work.</param>
        /// <returns>The SKColor object.</returns>
        public static SKColor ToSKColor(this Enum value)
        {
            var attributes = value.GetType().GetRuntimeField(value.ToString()).GetCustomAttributes(typeof(DisplayColorAttribute), false) as DisplayColorAttribute[];
            // If the field has no DisplayColorAttribute, SKColors.Empty is returned.
            if (attributes.Length == 0)
                return SKColors.Empty;
            // The color passes through a "#RRGGBB" string, so alpha is dropped and the result is
            // fully opaque.
            return SKColor.Parse(attributes[0].DisplayColor.ToHexString());
        }

        /// <summary>
        /// Converts and enumeration to his value.
        /// </summary>
        /// <param name="value">The enum value on which this extension should work.</param>
        /// <returns>The string representation of the value.</returns>
        public static string ToValue(this Enum value)
        {
            var attributes = value.GetType().GetRuntimeField(value.ToString()).GetCustomAttributes(typeof(ValueAttribute), false) as ValueAttribute[];
            if (attributes.Length == 0)
                return null;
            return attributes[0].Value;
        }

        /// <summary>
        /// Converts an enumeration to his type.
        /// </summary>
        /// <param name="value">The enum value on which this extension should work.</param>
        /// <returns>The string representation of the type.</returns>
        public static string ToType(this Enum value)
        {
            var attributes = value.GetType().GetRuntimeField(value.ToString()).GetCustomAttributes(typeof(TypeAttribute), false) as TypeAttribute[];
            if (attributes.Length == 0)
                return null;
            return attributes[0].Type;
        }

        /// <summary>
        /// Adjusts the fontsize depending on the display scale factor
        /// </summary>
        /// <param name="obj">The object that needs adjustment.</param>
        public static void AdjustFontSize(this object obj)
        {
            // Works on any object that has a double FontSize property. Objects without one are
            // left unchanged.
            var type = obj.GetType();
            var propertyInfo = type.GetRuntimeProperty("FontSize");
            int buttonAdjustment = 0;

            // iOS tablets get an extra -2 on top of the step chosen by scale factor.
            if (Device.Idiom == TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS)
            {
                buttonAdjustment = -2;
            }

            if (propertyInfo != null)
            {
                // The adjustment is added to the current size, so each call shifts the font again.
                // Call it once per object.
                var fontsize = (double)propertyInfo.GetValue(obj);
                // Scale factor steps: 4 and up gives +2, 3.5 to below 4 gives 0, 3 to below 3.5
                // gives -1, 2 to below 3 gives -2, 1.5 to below 2 gives -3, below 1 gives -6. For
                // example, size 16 at factor 3.2 becomes 15.
                if (App.DisplayScaleFactor >= 4)
                {
                    propertyInfo.SetValue(obj, fontsize + 2 + buttonAdjustment);
                }
                else if (App.DisplayScaleFactor >= 3.5 && App.DisplayScaleFactor < 4)
                {
                    propertyInfo.SetValue(obj, fontsize + buttonAdjustment);
                }
                else if (App.DisplayScaleFactor >= 3 && App.DisplayScaleFactor < 3.5)
                {
                    propertyInfo.SetValue(obj, fontsize - 1 + buttonAdjustment);
                }
                else if (App.DisplayScaleFactor >= 2)
                {
                    propertyInfo.SetValue(obj, fontsize - 2 + buttonAdjustment);
                }
                else if (App.DisplayScaleFactor >= 1.5 && App.DisplayScaleFactor < 2)
                {
                    propertyInfo.SetValue(obj, fontsize - 3 + buttonAdjustment);
                }
                else if (App.DisplayScaleFactor < 1)
                {
                    propertyInfo.SetValue(obj, fontsize - 6 + buttonAdjustment);
                }
            }
        }

        /// <summary>
        /// Gets the Hex string for a Color.
        /// </summary>
        /// <param name="c">The color</param>
        /// <returns>The hex value</returns>
        public static string ToHexString(this Color c)
        {
            // Channels run from 0 to 1 and are scaled to 0 to 255 with truncation. For example, R
            // = 0.5 gives 127, which is "7F". Alpha is not included.
            return $"#{(int) (c.R * 255):X2}{(int) (c.G * 255):X2}{(int) (c.B * 255):X2}";
        }

        /// <summary>
        /// Gets the RGB string for a Color.
        /// </summary>
        /// <param name="c">The color</param>
        /// <returns>The RGB value</returns>
        public static string ToRgbString(this Color c)
        {
            // Uses the same truncated 0 to 255 scaling as ToHexString. For example, (1, 0.5, 0)
            // gives "RGB(255, 127, 0)".
            return $"RGB({(int) (c.R * 255)}, {(int) (c.G * 255)}, {(int) (c.B * 255)})";
        }


        /// <summary>
        /// True for device types that report CO2. A UCCO2 node counts only when it is not on the
        /// VIRT network, and a BOX counts only when its co2 reading is not zero.
        /// </summary>
        public static bool IsCO2Node(this NodeInfo ni)
        {
            return (NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.VLVCO2RH ||
                (NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.CO2 ||
                (NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.IAVCO2 ||
                ((NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.UCCO2 && !IsVIRT(ni)) ||
                (NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.VLVCO2 ||
                ((NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.BOX && ni.co2 != 0);
        }

        /// <summary>
        /// True for device types that report RH. A UCRH node counts only when it is not on the VIRT
        /// network, and a BOX counts only when its rh reading is not zero.
        /// </summary>
        public static bool IsRHNode(this NodeInfo ni)
        {
            return (NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.VLVCO2RH ||
                (NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.IAVRH ||
                (NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.RH ||
                ((NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.UCRH && !IsVIRT(ni)) ||
                (NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.VLVRH ||
                ((NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.BOX && ni.rh != 0);
        }


        public static bool IsValve(this NodeTypes.NodeDeviceType n)
        {
            return n == NodeTypes.NodeDeviceType.VLV ||
                   n == NodeTypes.NodeDeviceType.VLVCO2 ||
                   n == NodeTypes.NodeDeviceType.VLVRH ||
                   n == NodeTypes.NodeDeviceType.VLVVOC ||
                   n == NodeTypes.NodeDeviceType.VLVCO2RH;
        }

        /// <summary>
        /// Valves with a sensor (VLVRH, VLVVOC, VLVCO2, VLVCO2RH) also count as valves in IsValve,
        /// so the two checks can both be true.
        /// </summary>
        public static bool IsSensor(this NodeTypes.NodeDeviceType n)
        {
            return n == NodeTypes.NodeDeviceType.CO2 ||
                   n == NodeTypes.NodeDeviceType.RH ||
                   n == NodeTypes.NodeDeviceType.COMB ||
                   n == NodeTypes.NodeDeviceType.UCRH ||
                   n == NodeTypes.NodeDeviceType.UCVOC ||
                   n == NodeTypes.NodeDeviceType.UCCO2 ||
                   n == NodeTypes.NodeDeviceType.VLVRH ||
                   n == NodeTypes.NodeDeviceType.VLVVOC ||
                   n == NodeTypes.NodeDeviceType.VLVCO2 ||
                   n == NodeTypes.NodeDeviceType.VLVCO2RH || 
                   n == NodeTypes.NodeDeviceType.UCBATRH ||
                   n == NodeTypes.NodeDeviceType.IAVRH ||
                   n == NodeTypes.NodeDeviceType.IAVVOC ||
                   n == NodeTypes.NodeDeviceType.IAVCO2;
        }

        public static bool IsZone(this NodeInfo n)
        {
            // A node is treated as a zone when its prnt value is 1.
            return n.prnt == 1;
        }

        /// <summary>
        /// UCCO2, UCRH, UCVOC and UCBATRH also count as sensors in IsSensor.
        /// </summary>
        public static bool IsUserControl(this NodeTypes.NodeDeviceType n)
        {
            return n == NodeTypes.NodeDeviceType.UC ||
                n == NodeTypes.NodeDeviceType.UCBAT ||
            n == NodeTypes.NodeDeviceType.UCBATRH||
            n == NodeTypes.NodeDeviceType.UCCO2 ||
            n == NodeTypes.NodeDeviceType.UCRH ||
            n == NodeTypes.NodeDeviceType.UCVOC;
        }

        public static bool IsControlUnit(this NodeTypes.NodeDeviceType n)
        {
            return n == NodeTypes.NodeDeviceType.CLIMA || n == NodeTypes.NodeDeviceType.TRONIC;
        }

        public static bool IsBox(this NodeInfo ni)
        {
            // A node counts as a box either by its device type or by having node number 1.
            return ((NodeTypes.NodeDeviceType)ni.devtype == NodeTypes.NodeDeviceType.BOX || ni.node == 1);
        }

        public static bool IsRF(this NodeInfo n)
        {
            return (int)(NodeTypes.NodeNetwork)n.netw == (int)NodeTypes.NodeNetwork.RF;
        }

        public static bool IsVIRT(this NodeInfo n)
        {
            return (int)(NodeTypes.NodeNetwork)n.netw == (int)NodeTypes.NodeNetwork.VIRT;
        }

        public static bool IsWI(this NodeInfo n)
        {
            return (int)(NodeTypes.NodeNetwork)n.netw == (int)NodeTypes.NodeNetwork.WI;
        }
    }
}
