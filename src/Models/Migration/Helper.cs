/*
 * Static helpers that read migration XML, where each property element has a name child and a value
 * child, and turn it into typed values, fill settings, binding paths and alert ranges.
 * parseXMLElement and parseXMLStyle find a property by name and convert its text according to a
 * type keyword. Color text goes through decimalToColor, which parseXMLFillArray also uses for each
 * gradient stop. The binding helpers walk a fixed chain of nested elements under a binding's value
 * to reach an endpoint id, a display name or an array index. Number parsing uses en-US culture, so
 * a dot is the decimal separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CyleRia.Models.Bindings;

namespace CyleRia.Models.Migration
{
    public static class Helper
    {

        /// <summary>
        /// Takes the first element whose name child equals property and converts its value child
        /// according to type: decimal, int, string, color or bool. Any other type keyword, or a
        /// property that is not found, returns null.
        /// </summary>
        public static dynamic? parseXMLElement(IEnumerable<XElement> properties, string type, string property)
        {
            string? value;
            if(type != "bool")
            {
                // Every element in properties must have a name child, or the lambda throws; when
                // no name matches, FirstOrDefault returns null and so does value.
                value = properties.Where(x => x.Element("name")!.Value == property)?.FirstOrDefault()?.Element("value")!.Value;
            }
            else
            {
                // Specfic for bool type where binary data hex string type wrongly included, should skip it.
                XElement? valueAttribute = properties.Where(x => x.Element("name")!.Value == property)?.FirstOrDefault();
                // For bool the tag name of the first child under value is read instead of its
                // text, so that tag must read true, false, array or number; First() throws when
                // value has no child elements.
                value = valueAttribute == null ? null : valueAttribute.Element("value")!.Elements().First().Name.ToString();
            }
            if (value != null)
            {
                // en-US keeps the dot as decimal separator whatever the machine culture is.
                var culture = CultureInfo.CreateSpecificCulture("en-US");
                var style = NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign;
                // decimal.Parse throws on malformed text instead of returning null.
                if (type == "decimal") return System.Decimal.Parse(value, culture);
                if (type == "int")
                {
                    // int goes through decimal so text like 12.7000000000 parses. The cast
                    // truncates toward zero, so 12.7 gives 12 and -3.9 gives -3. Text with
                    // thousands separators, spaces or an exponent fails the restricted style and
                    // gives 0.
                    if (decimal.TryParse(value, style, culture, out decimal decimalVal))
                    {
                        return (int)decimalVal;
                    }
                    return 0;
                }
                if (type == "string") return value;
                if (type == "color") return decimalToColor(value);
                if(type == "bool")
                {
                    // An array or number tag means the flag is stored as a number, so the whole
                    // value text is parsed again and any non-zero number is true: 1.0000000000
                    // gives true and 0 gives false.
                    if (value == "array" || value == "number")
                    {
                        // second attemps for numeric value
                        var numberVal = decimal.Parse(properties.Where(x => x.Element("name")!.Value == property)?.FirstOrDefault()?.Element("value")!.Value, culture);
                        return Convert.ToBoolean(numberVal);
                    }
                    // Convert.ToBoolean on a string accepts only true or false, ignoring case, and
                    // throws on anything else.
                    return Convert.ToBoolean(value, culture);
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same lookup as parseXMLElement over style elements, with two differences: int
        /// uses decimal.Parse, so bad text throws instead of giving 0, and bool has no numeric
        /// second attempt.
        /// </summary>
        public static dynamic? parseXMLStyle(IEnumerable<XElement> styles, string type, string property)
        {
            string? value;
            if (type != "bool")
            {
                value = styles.Where(x => x.Element("name")!.Value == property)?.FirstOrDefault()?.Element("value")!.Value;
            }
            else
            {
                // Specfic for bool type where binary data hex string type wrongly included, should skip it.
                XElement? valueAttribute = styles.Where(x => x.Element("name")!.Value == property)?.FirstOrDefault();
                value = valueAttribute == null ? null : valueAttribute.Element("value")!.Elements().First().Name.ToString();
            }
            
            if (value != null)
            {
                CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
                if(type == "decimal") return System.Decimal.Parse(value, culture);
                // The cast truncates, so 4.9 becomes 4.
                if (type == "int") return (int)System.Decimal.Parse(value, culture);
                if (type == "string") return value;
                if (type == "color") return decimalToColor(value);
                if (type == "bool") return Convert.ToBoolean(value, culture);

            }
            return null;
        }

        // Fills parsing
        // Multiple fill properties to class 
        // https://stackoverflow.com/questions/3763941/creating-new-object-and-initializing-it-from-superclass-object
        public static dynamic parseXMLFillArray(IEnumerable<XElement> properties, Fill fill)
        {
            // Type 
            // One simplied scenario,only one type onces
            String? type = properties.Where(x => x.Element("name")!.Value == "fillType")?.FirstOrDefault()?.Element("value")!.Value;

            // Border only, no solid color
            var borderOnlyData = properties.Where(x => x.Element("name")!.Value == "solidIndex")?.FirstOrDefault()?.Element("value")!.Value;

            // gradientRotation, when present, sets fill.rotation near the end of the method.
            var rotationData = properties.Where(x => x.Element("name")!.Value == "gradientRotation")?.FirstOrDefault()?.Element("value")!.Value;

            XElement? @alphaData = properties.Where(x => x.Element("name")!.Value == "alphas")?.FirstOrDefault();
            // alphas, colors and ratios each keep their entries under value/array. An absent
            // property leaves its array null here, and the array is swapped for an empty one below
            // so the lengths can be compared.
            XElement[]? alphaXElements =  @alphaData == null ? null : @alphaData.Element("value")!.Element("array")!.Elements().ToArray();

            XElement? @colorData = properties.Where(x => x.Element("name")!.Value == "colors")?.FirstOrDefault();
            XElement[]? colorXElements = @colorData == null ? null : colorData.Element("value")!.Element("array")!.Elements().ToArray();

            XElement? @ratioData = properties.Where(x => x.Element("name")!.Value == "ratios")?.FirstOrDefault();
            XElement[]? ratioXElements = @ratioData == null ? null : ratioData.Element("value")!.Element("array")!.Elements().ToArray();

            alphaXElements = alphaXElements == null ? new XElement[0] : alphaXElements;
            colorXElements = colorXElements == null ? new XElement[0] : colorXElements;
            ratioXElements = ratioXElements == null ? new XElement[0] : ratioXElements;

            // The longest of the three lists sets how many color stops are built. For example, 3
            // colors and 3 ratios with no alphas give 3 stops.
            int numberOfPaths = Math.Max(Math.Max(alphaXElements!.Length, colorXElements!.Length), ratioXElements!.Length);
     
            // A missing or solid fillType is disabled only when solidIndex is the exact text
            // 0.0000000000, because this is a string comparison. Every other fill type is enabled.
            if (type == null || type == "solid")
            {
                if (borderOnlyData == "0.0000000000")
                {
                    fill.enabled = false;
                }
                else
                {
                    fill.enabled = true;
                }
            }
            else
            {
                fill.enabled = true;
            }

            // Without a fillType, fill.type and fill.color stay as the caller passed them in.
            if (type != null)
            {
                fill.type = type;
                var colors = new List<Color>();
                for (int i = 0; i < numberOfPaths; i++)
                {
                    Color solidColor = new Color("#000000");
                    // A list is applied only when its length equals numberOfPaths. A shorter list
                    // is skipped as a whole, so 2 alphas beside 3 colors leave every stop with the
                    // alpha set by the Color constructor.
                    if(alphaXElements.Length == numberOfPaths)
                    {
                        solidColor.alpha = decimal.Parse(alphaXElements![i]!.Value, new CultureInfo("en-US"));
                    }
                    
                    if(colorXElements.Length == numberOfPaths)
                    {
                        // Colors arrive as decimal text and decimalToColor turns each one into
                        // #RRGGBB.
                        solidColor.color = decimalToColor((string)colorXElements![i].Value);
                    }

                    if (ratioXElements.Length == numberOfPaths)
                    {
                        // Ratio
                        solidColor.ratio = decimal.Parse(ratioXElements![i]!.Value, new CultureInfo("en-US"));
                    }

                    colors.Add(solidColor);
                }

                fill.color = colors;

                // For the solid type the first stop built is removed, so n stops become n-1, and a
                // single stop leaves an empty color list.
                if (type == "solid" && fill.color.Count > 0)
                {
                    // Remove the default first solid object from the array
                    fill.color.Remove(fill.color[0]);
                }
            }

            if (rotationData != null)
            {
                // Convert.ToInt32 rounds the rotation to the nearest integer, with halves going to
                // even, and then 90 is added, so 45.0000000000 becomes 135.
                fill.rotation = Convert.ToInt32(decimal.Parse(rotationData, new CultureInfo("en-US"))) + 90;
            }

            // The Fill passed in is modified and then returned, so the caller's reference sees
            // every change.
            return fill;
        }

        /// <summary>
        /// Builds a path into fill.color for a component. A solid fill maps to stop 0, and other
        /// fill types map to the stop index read from the binding's chain.
        /// </summary>
        public static string parseColorBinding(XElement component, XElement binding)
        {
            /* component */
            string? fillType = component.Element("properties")!.Elements("property")!.Where(x => x.Element("name")!.Value == "fillType")?.FirstOrDefault()?.Element("value")!.Value;

            // The index comes from the first array in the endpoint chain, under the properties
            // entry, from the property with id value; for example 2.0000000000 rounds to 2. Every
            // element on this path must exist or this throws, and it runs before the fill type is
            // checked.
            int index = Convert.ToInt32(decimal.Parse(binding.Element("value")!
                    // In useful case, bindings will have more complicated formulation
                    // In these case, we need additionally mapping it to the correct index of color array
                    // So here, we are detecting whether there's an extra mapping (value -> '')
                    // That means the binding will have to additionally replace the index fields base on given parameter
                    // Array list index
                    .Element("binding")!.Element("endpoint")!.Element("chain")!.Element("array")!.Element("property")!.Element("object")!.Elements("property")!
                    .Where(child => child.Attribute("id")!.Value == "properties").First().Element("array")!.Element("property")!.Element("object")!
                    .Elements("property")!.Where(child2 => child2.Attribute("id")!.Value == "value").First().Value, new CultureInfo("en-US")));

            if (fillType == "solid")
            {
                // solid color should parsed from fill.color.0 property
                return "fill.color.0.color";
            }
            return "fill.color." + index + ".color";
        }

        /// <summary>
        /// Numeric text is read as an integer RGB value and written as uppercase hex padded to six
        /// digits: 16711680 becomes #FF0000 and 255 becomes #0000FF. Any other text is looked up as
        /// a color name.
        /// </summary>
        public static string decimalToColor(string value)
        {
            CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
            var style = NumberStyles.AllowDecimalPoint;
            // Only a decimal point is allowed, so text with a minus sign fails here and goes to
            // the name lookup.
            if (decimal.TryParse(value, style, culture, out decimal decimalVal))
            {
                // Convert.ToInt32 rounds fractions to the nearest integer. PadLeft only adds
                // digits, so values above FFFFFF give more than six hex digits.
                return "#" + Convert.ToInt32(decimalVal).ToString("X").PadLeft(6, '0');
            }
            else
            {
                // This is a c# only function
                // If color cannot found with that name, a transparent color will be given.
                var clr = System.Drawing.Color.FromName(value);
                // XX for any two hex number 
                // https://learn.microsoft.com/en-us/dotnet/standard/base-types/standard-numeric-format-strings?wt.mc_id=2803078#the-hexadecimal-x-format-specifier
                // https://learn.microsoft.com/en-us/dotnet/core/compatibility/3.0#display-colors-by-name
                return "#" + clr.R.ToString("X2")
                            + clr.G.ToString("X2")
                            + clr.B.ToString("X2");
            }
        }

        /// <summary>
        /// The endpoint's displayname attribute must exist or the ! access throws. A non-empty
        /// displayname becomes range.alpha and the endpoint id becomes uuid; an empty one returns a
        /// default Binding.
        /// </summary>
        public static Binding InitialBindingProperties(XElement binding)
        {
            string value = binding.Element("value")!.Element("binding")!.Element("endpoint")!.Attribute("displayname")!.Value;
            if (!string.IsNullOrEmpty(value))
            {
                Binding newBinding = new Binding();
                // id is read only when displayname is non-empty, and this attribute must also
                // exist.
                newBinding.uuid = binding.Element("value")!.Element("binding")!.Element("endpoint")!.Attribute("id")!.Value;
                newBinding.range.alpha = value;

                return newBinding;
            }
            else
            {
                return new Binding();
            }
        }
        /// <summary>
        /// Convert.ToInt32 -> int (32bit) & long (64bit)
        /// Convert.ToDouble -> double (64bit) & decimal(128bit)
        /// Convert.ToSingle -> float (32bit)
        /// Convert.ToDecimal is higer accuracy tahn Convert.ToDouble - https://stackoverflow.com/questions/5473553/which-value-type-to-use-in-c-sharp-data-conversion
        /// </summary>
        /// <param name="binding"></param>
        /// <returns></returns>
        public static int RangePosition(XElement binding)
        {
            // Every step uses null-conditional access, so a missing element ends in -1 instead of
            // an exception. Unlike parseColorBinding, it takes the last array in the chain, not
            // the first.
            string? rangePosition = binding.Element("value")?
                .Element("binding")?
                .Element("endpoint")?
                .Element("chain")?
                .Elements("array")?
                .LastOrDefault()?
                .Element("property")?
                .Element("object")?
                .Elements("property")?
                .FirstOrDefault(el => el.Attribute("id")?.Value == "properties")?
                .Element("array")?
                .Element("property")?
                .Element("object")?
                .Elements("property")?
                //sample of properties extension example : position = 8 in this sample
                /*
                <array>
						  <property id="properties">
						    <array>
                <property id="0">
                  <object>
                    <property id="type">number</property>
                    <property id="value">
                        <value>8.0000000000</value>
                    </property>
                  </object>
                </property>
							</array>
						  </property>
						</array>
                */
                .FirstOrDefault(el => el.Attribute("id")?.Value == "value")?
                .Value;

            if (!string.IsNullOrEmpty(rangePosition))
            {
                // Text like 8.0000000000 gives 8, and decimal.ToInt32 truncates toward zero, so
                // 8.9 also gives 8.
                return decimal.ToInt32(Convert.ToDecimal(rangePosition, new CultureInfo("en-US")));
            }
            else
            {
                // An absent or empty value returns -1.
                return -1;
            }
        }

        /// <summary>
        /// Splits the span from lowest to highest at each alert level, in list order without
        /// sorting. Levels [30, 70] with lowest 0 and highest 100 give 0-30, 30-70 and 70-100. The
        /// list must hold at least one level, because Count - 1 is used as an index below.
        /// </summary>
        public static WidgetAlertRange[] CreateAlertRanges(List<float> alertLevelGroup, float highest, float lowest)
        {
            var alertRanges = new List<WidgetAlertRange>();
            for(int i = 0;i< alertLevelGroup.Count; i++)
            {
                WidgetAlertRange range = new WidgetAlertRange();
                if ( i == 0)
                {
                    range.from = lowest;
                    range.to = alertLevelGroup[i];
                }
                else
                {
                    range.from = alertLevelGroup[i-1];
                    range.to = alertLevelGroup[i];
                }
                alertRanges.Add(range);
            }
            // The closing range runs from the last level up to highest, so n levels always give
            // n+1 ranges.
            WidgetAlertRange lastRange = new WidgetAlertRange();
            lastRange.from = alertLevelGroup[alertLevelGroup.Count - 1];
            lastRange.to = highest;
            alertRanges.Add(lastRange);
            return alertRanges.ToArray();
        }
        /// <summary>
        /// Extension method that is true when every character satisfies char.IsDigit, which also
        /// accepts Unicode digits from other scripts. A sign or a decimal point makes it false.
        /// </summary>
        public static bool IsNumeric(this string s)
        {
            return s.All(char.IsDigit);
        }
    }
}
