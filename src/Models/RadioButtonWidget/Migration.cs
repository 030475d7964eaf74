/*
 * Builds a radio button model from one component's XML description and turns the component's
 * binding XML into a list of bindings on that model's property paths. The parsing method reads the
 * sizes, position, labels, selection series and style values, filling in defaults first so that
 * any styles present can override them. The binding method maps each binding name to a dotted
 * property path in the same model. Selection source and destination bindings go through a second
 * pass that finds the series index in the same order the parsing method used to build the data
 * insertion list. Bindings with no known mapping are written to the database context as missed
 * bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyleRia.Models.Migration;
using CyleRia.Models.Bindings;

namespace CyleRia.Models.RadioButtonWidget
{
    public class Migration
    {
        /// <summary>
        /// Used only by the binding method, to record and save bindings that could not be mapped.
        /// </summary>
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        //parseComponentProperties generates a new instance of RadioButton and populates its properties by parsing XML data from the provided XElement. 
        //It handles various properties such as size, position, labels, orientation, style, etc., defaulting them to sensible values if not explicitly provided in the XML. 
        //The method system also has the ability to set values based on the class name of the component and its styles.
        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            //initialize RadioButton
            RadioButton returnObj = new RadioButton();
            // The properties element is required; every later property lookup searches these
            // children.
            var componentProperties = component.Element("properties")!.Elements("property");

            //parse component class name
            var componentClassName = component.Attribute("className")!.Value;

            //parse component styles existence
            bool hasStyles = component.Elements("styles").Any();

            //size
            var x = Helper.parseXMLElement(componentProperties, "int", "width");
            // Each value is copied only when present, so a missing width or height keeps whatever
            // the new RadioButton starts with.
            if (x != null)
                returnObj.size.width = (int)x;

            x = Helper.parseXMLElement(componentProperties, "int", "height");
            if (x != null)
                returnObj.size.height = (int)x;
            
            //position
            x = Helper.parseXMLElement(componentProperties, "int", "x");
            // Offsets are added so nested components end up in absolute coordinates; for example,
            // x = 10 inside a parent at x = 100 gives 110, and the default offsets of 0 leave
            // values unchanged.
            if (x != null)
                returnObj.position.x = (int)(x + parentX);

            x = Helper.parseXMLElement(componentProperties, "int", "y");
            if (x != null)
                returnObj.position.y = (int)(x + parentY);

            //labels
            var labels = parseSeriesXML(componentProperties, "labels", "string");
            // Labels come back as a null array when the component has no labels property, and each
            // string element becomes one label.
            if (labels != null)
            {
                returnObj.labels.text.AddRange(labels.Select(label => label.Value));
            }
            else
            {
                // With no labels property the widget still gets three placeholder labels, numbered
                // 1 to 3.
                for (int i = 1; i <= 3; i++)
                {
                    returnObj.labels.text.Add($"Radio Button {i}");
                }
            }

            // dataInsertion
            var seriesArray = componentProperties.Where(e => e.Element("name")!.Value == "selectionSeries")
                .FirstOrDefault()?.Element("value")!.Element("object")!.Elements("property");
            // The selectionSeries object holds one property per series, and each series object
            // carries a key (its display name) and a value (its insertion type).
            if (seriesArray != null)
            {
                List<DataInsertion> dataInsertionTmp = new List<DataInsertion>();
                // The loop index doubles as the series position, which the binding method later
                // finds again to build paths such as dataInsertion.0.source.
                for (int i = 0; i < seriesArray.Count(); i++)
                {
                    var seriesObjectProperties = seriesArray.ElementAt(i).Element("object")!.Elements("property");

                    string? displayName = (seriesObjectProperties.Where(s => s.Attribute("id")!.Value == "key")
                        .FirstOrDefault())?.Value;

                    string? insertionType = (seriesObjectProperties.Where(s => s.Attribute("id")!.Value == "value")
                        .FirstOrDefault())?.Value;

                    // Both spellings of filtered rows are turned into filteredRows and switch the
                    // widget off by-series mode, statusList is kept as it is, and any other type
                    // is lowercased.
                    switch (insertionType)
                    {
                        case "filteredRows":
                            returnObj.bySeries = false;
                            break;
                        case "Filtered Rows":
                            insertionType = "filteredRows";
                            returnObj.bySeries = false;
                            break;
                        case "statusList":
                            break;

                        default: insertionType = insertionType!.ToLower();
                            break;
                    }

                    dataInsertionTmp.Add(new DataInsertion
                    {
                        name = displayName! ,
                        insertionType = insertionType
                    });
                }

                // This replaces the whole list only when the selectionSeries property exists;
                // otherwise the model keeps its initial list.
                returnObj.dataInsertion = dataInsertionTmp;
            }


            //orientation
            var orientation = Helper.parseXMLElement(componentProperties, "string", "orientation");
            if (orientation != null)
            {
                returnObj.orientation = (string)orientation;
            }
            else
            {
                // When no orientation is given, the buttons are laid out vertically.
                returnObj.orientation = "vertical";
            }


            //defaultSelection
            var selectedType = Helper.parseXMLElement(componentProperties, "string", "selectedType");
            if (selectedType != null)
            {
                // The capitalised form is turned to lowercase; any other selection type is stored
                // unchanged.
                if (selectedType == "Position")
                {
                    selectedType = "position";
                }
               
                returnObj.defaultSelection.type = (string)selectedType;
            }

            var selectedIndex = Helper.parseXMLElement(componentProperties, "string", "selectedItemOrIndex");
            if (selectedIndex !=  null)
            {
                returnObj.defaultSelection.selectedItem = (string)selectedIndex;
            }

            //ignoreEndBlanks
            var ignoreEndBlanks = Helper.parseXMLElement(componentProperties, "bool", "ignoreEndBlanks");
            if (ignoreEndBlanks != null)
            {
                returnObj.ignoreEndBlanks = (bool)ignoreEndBlanks;
            }

            //marker
            returnObj.marker.outerSelected.fill.color[0].color = "#60728C";
            // These marker defaults are set before the style section, so styles found later can
            // override them.
            returnObj.marker.innerSize = 6;
            // The basic radio button class gets its own look: borderless markers with a larger
            // outer size of 40, an inner size of 12, a gap of 5 and grey label colours.
            if (componentClassName == "com.infosol.uklabs.BasicRadioButton")
            {
                returnObj.marker.outerDefault.fill.color[0].color = "#1ABC9C";
                returnObj.marker.outerSelected.fill.color[0].color = "#1ABC9C";
                returnObj.marker.outerDefault.thickness = 0;
                returnObj.marker.outerSelected.thickness = 0;
                returnObj.gap = 5;

                returnObj.marker.outerSize = 40;
                returnObj.marker.innerSize = 12;

                returnObj.labels.font.color[0].color = "#999999";
                returnObj.labels.fontSelected.color[0].color = "#999999";
                returnObj.labels.fontOver.color[0].color = "#AAAAAA";
            }

            // Style overrides apply only when the component has a styles element; without one the
            // defaults above stay in place.
            if (hasStyles)
            {
                //parse component svg path
                var svgStyles = component.Element("styles")!.Elements("property");
                //border
                var onoff = Helper.parseXMLElement(svgStyles, "bool", "showBorder");
                if (onoff != null)
                {
                    returnObj.marker.outerDefault.stroke.enabled = (bool)onoff;
                    returnObj.marker.outerSelected.stroke.enabled = (bool)onoff;
                    // Turning the border setting on or off resets both thicknesses to 1, and a
                    // borderThickness read right after replaces that value.
                    returnObj.marker.outerDefault.thickness = 1;
                    returnObj.marker.outerSelected.thickness = 1;
                }

                var border = Helper.parseXMLElement(svgStyles, "int", "borderThickness");
                if (border != null)
                {
                    returnObj.marker.outerDefault.thickness = (int)border;
                    returnObj.marker.outerSelected.thickness = (int)border;
                }

                var borderColor = Helper.parseXMLElement(componentProperties, "color", "borderColor");
                if (borderColor != null)
                {
                    returnObj.marker.outerDefault.stroke.color[0].color = (string)borderColor;
                    returnObj.marker.outerSelected.stroke.color[0].color = (string)borderColor;
                }  
               

                //label fontStyle and fontWeight
                //for basic
                dynamic fontWeight;
                dynamic fontStyle;
                dynamic fontColor;
                dynamic fontSize;
                dynamic fontFamily;
                dynamic defaultColor;
                // Label font values are read from different keys depending on the class: nested
                // item style paths for most components, flat title keys for the basic radio
                // button.
                if (componentClassName != "com.infosol.uklabs.BasicRadioButton")
                {
                    fontWeight = Helper.parseXMLStyle(svgStyles, "string", "itemStyleName.labelStyleName.fontWeight");
                    fontStyle = Helper.parseXMLStyle(svgStyles, "string", "itemStyleName.labelStyleName.fontStyle");
                    fontColor = Helper.parseXMLStyle(svgStyles, "color", "itemStyleName.labelStyleName.color");
                    fontSize = Helper.parseXMLStyle(svgStyles, "int", "itemStyleName.labelStyleName.fontSize");
                    fontFamily = Helper.parseXMLStyle(svgStyles, "string", "itemStyleName.labelStyleName.fontFamily");
                    defaultColor = Helper.parseXMLStyle(svgStyles, "color", "itemStyleName.upStyleName.customColor");
               
                }
                else
                {
                    fontWeight = Helper.parseXMLElement(svgStyles, "string", "titleFontWeight");
                    fontStyle = Helper.parseXMLElement(svgStyles, "string", "titleFontStyle");
                    fontColor = Helper.parseXMLStyle(componentProperties, "color", "titleFontColor");
                    fontSize = Helper.parseXMLElement(svgStyles, "int", "titleFontSize");
                    fontFamily = Helper.parseXMLElement(svgStyles, "string", "titleFontFamily");

                    defaultColor = Helper.parseXMLStyle(componentProperties, "color", "defaultColor");
                }

                if (fontWeight != null)
                {
                    returnObj.labels.font.weight = (string)fontWeight;
                    returnObj.labels.fontOver.weight = (string)fontWeight;
                    returnObj.labels.fontSelected.weight = (string)fontWeight;
                }

                if (fontStyle != null)
                {
                    returnObj.labels.font.style = (string)fontStyle;
                    returnObj.labels.fontOver.style = (string)fontStyle;
                    returnObj.labels.fontSelected.style = (string)fontStyle;
                }

                var fontDecoration = Helper.parseXMLStyle(svgStyles, "string", "itemStyleName.labelStyleName.textDecoration");
                if (fontDecoration != null)
                {
                    returnObj.labels.font.decoration = (string)fontDecoration;
                    returnObj.labels.fontOver.decoration = (string)fontDecoration;
                    returnObj.labels.fontSelected.decoration = (string)fontDecoration;
                }

                // The label colour goes to all three font states first; titleOverColor below then
                // replaces only the hover state.
                if (fontColor != null)
                {
                    returnObj.labels.font.color[0].color = (string)fontColor;
                    returnObj.labels.fontOver.color[0].color = (string)fontColor;
                    returnObj.labels.fontSelected.color[0].color = (string)fontColor;
                } 
                
                var fontOverColor = Helper.parseXMLStyle(componentProperties, "color", "titleOverColor");
                if (fontOverColor != null)
                {
                    returnObj.labels.fontOver.color[0].color = (string)fontOverColor;
                }

                if (fontSize != null)
                {
                    returnObj.labels.font.size = (int)fontSize;
                    returnObj.labels.fontOver.size = (int)fontSize;
                    returnObj.labels.fontSelected.size = (int)fontSize;
                }

                if (fontFamily != null)
                {
                    returnObj.labels.font.family = (string)fontFamily;
                    returnObj.labels.fontOver.family = (string)fontFamily;
                    returnObj.labels.fontSelected.family = (string)fontFamily;
                }

                //marker
                var markerSize = Helper.parseXMLStyle(svgStyles, "int", "itemStyleName.buttonSize");
                // The button size sets the outer marker size; the same value later sets the inner
                // size.
                if (markerSize != null)
                {
                    returnObj.marker.outerSize = (int)markerSize;
                }

                if (defaultColor != null)
                {
                    // defaultColor fills both marker states, and a selected-state custom colour
                    // read next overrides only the selected one.
                    returnObj.marker.outerDefault.fill.color[0].color = (string)defaultColor;
                    returnObj.marker.outerSelected.fill.color[0].color = (string)defaultColor;
                }
                var selectedColor = Helper.parseXMLStyle(svgStyles, "color", "itemStyleName.selectedStyleName.customColor");
                if (selectedColor != null)
                {
                    returnObj.marker.outerSelected.fill.color[0].color = (string)selectedColor;
                }
                markerSize = Helper.parseXMLStyle(svgStyles, "int", "itemStyleName.buttonSize");
                if (markerSize != null)
                {
                    // With integer values the inner mark is a third of the button size plus one; a
                    // size of 14 gives 14 / 3 + 1 = 5.
                    returnObj.marker.innerSize = (int)(markerSize / 3 + 1);
                }

                var markerInnerColor = Helper.parseXMLStyle(componentProperties, "color", "markColor");
                if (markerInnerColor != null)
                {
                    returnObj.marker.innerDefault.fill.color[0].color = (string)markerInnerColor;
                }
                
            }

            //constant
            returnObj.rotation = 0;

            //boolean
            var binding = Helper.parseXMLElement(componentProperties, "string", "displayKey");
            // displayKey is stored as the dynamic visibility value.
            if (binding != null)
            {
                returnObj.dynamicVisibility.value = (string)binding;
            }
            return returnObj;
        }

        //parseSeriesXML parses XML data to find a specific series type within a component's XML and returns it as an array of XElement objects.
        private static XElement[]? parseSeriesXML(
            IEnumerable<XElement> xmlElement, 
            string name, 
            string type
        )
        {
            // Takes the array elements under the value of the property whose name matches; when
            // there is no such property, data is null and the method returns null.
            IEnumerable<XElement>? data = xmlElement.Where(x => x.Element("name")!.Value == name).FirstOrDefault()?.Element("value")!.Elements("array");
            if (data != null && data.Count() == 0)
            {
                // A matching property without an array falls back to the value elements
                // themselves, for series written without an array wrapper.
                data = xmlElement.Where(x => x.Element("name")!.Value == name).Elements("value");
            }

            XElement[]? arrayData = null;
            if (data != null)
            {
                // Items are usually wrapped as property elements holding the typed element; when
                // none are found, typed elements sitting directly under the container are used
                // instead.
                arrayData = data.Elements("property").Elements(type).ToArray();
                if (arrayData != null && arrayData.Count() == 0)
                {
                    arrayData = data.Elements(type).ToArray();
                }
            }
            else
            {
                arrayData = null;
            }

            return arrayData;
        }

        //parseBinding asynchronously parses XML data to create a list of Binding objects for a given component.
        public async Task<List<Binding>?> parseBindingAsync(XElement component)
        {
            IEnumerable<XElement> bindings = component.Elements("bindings");
            //ENDPOINTS
            if (bindings.ToArray().Length != 0)
            {
                IEnumerable<XElement> bindingsArray = bindings.Elements("property");
                List<Binding> returnArray = new List<Binding>();

                foreach (XElement binding in bindingsArray)
                {
                    // The helper fills the binding from its XML, and the binding name becomes its
                    // type, which drives the mapping below.
                    Binding tmpObj = Helper.InitialBindingProperties(binding);
                    tmpObj.type = (binding.Element("name")!.Value);
                    #region aliase
                    // Mapping happens only when the binding has a non-empty range alpha; otherwise
                    // the property keeps whatever the helper set.
                    if (!String.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // A second binding with the same type and alpha as one already added is
                        // marked skip, so it is neither added nor logged as missed.
                        if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {
                            tmpObj.property = "skip";
                        }
                        else
                        {
                            // Each known binding name becomes a dotted path into the RadioButton
                            // model, where a numeric segment such as .0. indexes a colour list;
                            // names not listed leave the property unset.
                            switch (tmpObj.type)
                            {
                                case "layoutX":
                                    tmpObj.property = "position.x";
                                    break;
                                case "layoutY":
                                    tmpObj.property = "position.y";
                                    break;
                                case "layoutW":
                                    tmpObj.property = "size.width";
                                    break;
                                case "layoutH":
                                    tmpObj.property = "size.height";
                                    break;
                                case "selectedItemOrIndex":
                                    tmpObj.property = "defaultSelection.selectedItem";
                                    break;
                                //handle color alias in basic radio
                                case "titleFontColor":
                                case "itemStyleName.labelStyleName.color":
                                    // A label colour binding also drives the selected font colour,
                                    // so a companion binding with a new id and the same alpha is
                                    // added before the main one.
                                    returnArray.Add(new Binding
                                    {
                                        uuid = Guid.NewGuid().ToString(),
                                        property = "labels.fontSelected.color.0.color",
                                        range = new BindingRange
                                        {
                                            alpha = tmpObj.range.alpha
                                        }
                                    });
                                    tmpObj.property = "labels.font.color.0.color";
                                    break;
                                case "titleOverColor":
                                    tmpObj.property = "labels.fontOver.color.0.color";
                                    break;
                                case "defaultColor":
                                    tmpObj.property = "marker.outerSelected.fill.color.0.color";
                                    // defaultColor covers both marker states: this binding targets
                                    // the selected fill, and a companion binding targets the
                                    // default fill.
                                    returnArray.Add(new Binding
                                    {
                                        uuid = Guid.NewGuid().ToString(),
                                        property = "marker.outerDefault.fill.color.0.color",
                                        range = new BindingRange
                                        {
                                            alpha = tmpObj.range.alpha
                                        }
                                    });
                                    break;
                                case "itemStyleName.upStyleName.customColor":
                                    tmpObj.property = "marker.outerDefault.fill.color.0.color";
                                    break;
                                case "itemStyleName.selectedStyleName.customColor":
                                    tmpObj.property = "marker.outerSelected.fill.color.0.color";
                                    break;
                                //others
                                case "labels":
                                    tmpObj.property = "labels.text";
                                    break;
                                //markColor
                                case "markColor":
                                    tmpObj.property = "marker.innerDefault.fill.color.0.color";
                                    break;
                                case "displayKey":
                                    tmpObj.property = "dynamicVisibility.value";
                                    break;
                                case "displayStatus":
                                    tmpObj.property = "dynamicVisibility.status";
                                    break;
                            }
                        }
                    }
                    #endregion
                    // Only mapped, non-skipped bindings are returned. Unmapped ones are logged
                    // unless they are selection source or destination bindings, which the second
                    // pass handles.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);

                    } else if (tmpObj.property == null && tmpObj.type != "selectionDes" && tmpObj.type != "selectionSrc")
                    {
                        
                        var missedBinding = new MissedBinding
                                {
                                    ComponentName = typeof(Migration).Namespace!,
                                    PropertyName = tmpObj.type,
                                };
                        _context.MissedBindings.Add(missedBinding);
                        // Saves once for each missed binding, so each one is written as it is
                        // found.
                        await _context.SaveChangesAsync();
                    }
                }
                // Selection bindings are rebuilt from their XML here, so whatever the first pass
                // did to them (skip, or an unset property) does not carry over.
                IEnumerable<XElement> SrcorDes = bindingsArray.Where(x => x.Element("name")!.Value == "selectionDes" || x.Element("name")!.Value == "selectionSrc");
                foreach (XElement element in SrcorDes)
                {
                    Binding tmpObj = Helper.InitialBindingProperties(element);
                    int seriesID = findSeriesIDInArray(component, element);
                    string DesorSrc;
                    if (element.Element("name")!.Value == "selectionDes")
                    {
                        DesorSrc = "destination";
                    }
                    else
                    {
                        DesorSrc = "source";
                    }
                    // The path points to the data insertion entry at the series index, for example
                    // dataInsertion.2.destination.
                    tmpObj.property = "dataInsertion." + seriesID.ToString() + "." + DesorSrc;
                    returnArray.Add(tmpObj);
                }
                return returnArray;
            }
            else
            {
                //for some components dont have any bindings
                return new List<Binding>();
            }

        }

        //findSeriesIDInArray locates the index of a series within component's series XML based on the source or destination name.
        private int findSeriesIDInArray(XElement component, XElement SrcOrDes)
        {
            // The basic radio button stores the series position directly as a number in the
            // binding chain, while other classes store the series name and need a lookup.
            var componentClassName = component.Attribute("className")!.Value;
            string? SerieName;

            if (componentClassName == "com.infosol.uklabs.BasicRadioButton")
            {
                SerieName = SrcOrDes.Element("value")!.Element("binding")!.Element("endpoint")!.Element("chain")!.Element("array")!.Elements("property").Elements("number").FirstOrDefault()!.Value;
                // The number is parsed with a culture whose decimal separator is a dot and then
                // truncated, so "2.0" gives index 2 whatever culture the current thread uses.
                return (int)float.Parse(SerieName, new System.Globalization.CultureInfo("en-US"));
            }
            else
            {
                // Follows the endpoint chain to the first property object, then to its properties
                // array, and takes the value entry there as the series name; any missing optional
                // step gives null.
                SerieName = SrcOrDes.Element("value")!.Element("binding")!.Element("endpoint")!.Element("chain")!.Element("array")!.Elements("property").FirstOrDefault()?.Element("object")?.Elements("property").Where(x => x.Attribute("id")!.Value == "properties").FirstOrDefault()?.Element("array")!.Element("property")!.Element("object")!.Elements("property").Where(child2 => child2.Attribute("id")!.Value == "value").FirstOrDefault()?.Value;
            }
            IEnumerable<XElement> data = component.Element("properties")!.Elements("property");

            IEnumerable<XElement>? seriesArray = data.Where(Ssx => Ssx.Element("name")!.Value == "selectionSeries").FirstOrDefault()?.Element("value")!.Element("object")!.Elements("property");
            int returnInt = 0;
            if (seriesArray != null)
            {
                // Scans the series in the same order as the parsing method's loop, so the index
                // found here matches that series' position in the data insertion list.
                for (int i = 0; i < seriesArray.Count(); i++)
                {
                    var seriesObjectProperties = seriesArray.ElementAt(i).Element("object")!.Elements("property");

                    string? displayName = seriesObjectProperties.Where(s => s.Attribute("id")!.Value == "key").FirstOrDefault()?.Value;
                    if (displayName == SerieName)
                    {
                        returnInt = i;
                        break;
                    }
                }
            }
            // Returns the first series whose key equals the name, and 0 when nothing matches or
            // the component has no selectionSeries property.
            return returnInt;
        }
    }
}
