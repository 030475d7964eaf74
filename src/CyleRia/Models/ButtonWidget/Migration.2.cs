using System.Xml.Linq;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;

namespace CyleRia.Models.ButtonWidget
{
    public partial class Migration
    {
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            var bindings = component.Elements("bindings");
            if (bindings.ToArray().Length > 0)
            {
                var properties = bindings.Elements("property");
                var returnArray = new List<Binding>();
                foreach (var property in properties)
                {
                    Binding tmpObj = Helper.InitialBindingProperties(property);
                    tmpObj.type = property.Element("name").Value;
                    if (tmpObj.range.alpha != null && tmpObj.range.alpha != "")
                    {
                        if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {
                            tmpObj.property = "skip";
                        }
                        else
                        {
                            switch (tmpObj.type)
                            {
                                case "x":
                                    tmpObj.property = "position.x";
                                    break;
                                case "y":
                                    tmpObj.property = "position.y";
                                    break;
                                case "label":
                                    tmpObj.property = "label.text";
                                    break;
                                case "url":
                                    tmpObj.property = "url";
                                    break;
                                case "color":
                                    tmpObj.property = "label.font.color.0.color";
                                    break;
                                case "upStyleName.customColor":
                                    tmpObj.property = "style.defaultButton.fill.color.0.color";
                                    break;
                                case "downStyleName.customColor":
                                    tmpObj.property = "style.pressedButton.fill.color.0.color";
                                    break;
                                case "textSelectedColor":
                                    tmpObj.property = "style.pressedButton.text.0.color";
                                    break;
                                case "overStyleName.customColor":
                                    tmpObj.property = "style.hoveredButton.fill.color.0.color";
                                    break;
                                case "textRollOverColor":
                                    tmpObj.property = "style.hoveredButton.text.0.color";
                                    break;
                                case "displayStatus":
                                    tmpObj.property = "dynamicVisibility.status";
                                    break;
                                case "displayKey":
                                    tmpObj.property = "dynamicVisibility.value";
                                    break;
                            }
                        }
                    }
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        MissedBinding missedBinding = new MissedBinding();
                        missedBinding.ComponentName = typeof(Migration).Namespace;
                        missedBinding.PropertyName = tmpObj.type;
                        _context.MissedBindings.Add(missedBinding);
                        await _context.SaveChangesAsync();
                    }
                }
                return returnArray;
            }
            else
            {
                return new List<Binding>();
            }
        }

    }
}
