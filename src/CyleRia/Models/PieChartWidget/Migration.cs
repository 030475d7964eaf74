using System.Xml.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using CyleRia.Models.Bindings;
using System.Linq;
using Newtonsoft.Json;

namespace CyleRia.Models.PieChartWidget
{
    /// \ingroup Cyleria
    public partial class Migration
    {
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            var transFormBinding = component
           .Elements("bindings");
            if (transFormBinding.ToArray().Length != 0)
            {
                var getProperties = transFormBinding
                        .Elements("property");

                var returnArray = new List<Binding>();
                foreach (var property in getProperties)
                {
                    var tmpObj = Models.Migration.Helper.InitialBindingProperties(property);
                    int arrayPosition = Models.Migration.Cartesian.ChartArrayPosition(property);
                    tmpObj.type = property.Element("name").Value;
                    if (!string.IsNullOrEmpty(tmpObj.range.alpha))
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
                                case "height":
                                    tmpObj.property = "size.height";
                                    break;
                                case "width":
                                    tmpObj.property = "size.width";
                                    break;
                                case "title":
                                    tmpObj.property = "title.text";
                                    break;
                                case "subtitle":
                                    tmpObj.property = "subTitle.text";
                                    break;
                                case "displayStatus":
                                    tmpObj.property = "dynamicVisibility.status";
                                    break;
                                case "displayKey":
                                    tmpObj.property = "dynamicVisibility.value";
                                    break;
                                case "data":
                                    tmpObj.property = "data.values";
                                    break;
                                case "categoryLabels":
                                    tmpObj.property = "data.categories";
                                    break;
                                case "titleStyleName.color":
                                    tmpObj.property = "title.font.color.0.color";
                                    break;
                                case "subTitleStyleName.color":
                                    tmpObj.property = "subTitle.font.color.0.color";
                                    break;
                                case "legendStyleName.fillColor":
                                    tmpObj.property = "legend.fill.color.0.color";
                                    break;
                                case "legendStyleName.borderColor":
                                    tmpObj.property = "legend.border.color.0.color";
                                    break;
                                case "markColors":
                                    tmpObj.property = "data.colors." + arrayPosition.ToString();
                                    break;
                                case "legendStyleName.color":
                                    tmpObj.property = "legend.font.color.0.color";
                                    break;
                                case "datalabelColors":
                                    tmpObj.property = "label.font.color.0.color";
                                    break;
                                case "borderStyleName.customColor":
                                    tmpObj.property = "background.color.0.color";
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
                        var result = new MissedBinding
                        {
                            ComponentName = typeof(Migration).Namespace!,
                            PropertyName = tmpObj.type
                        };
                        _context.MissedBindings.Add(result);
                        await _context.SaveChangesAsync();
                    }
                }
                return returnArray;
            }
            return new List<Binding>();
        }
        private static XElement[] parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type)
        {
            var getProperties = xmlElement.Where(x => x.Element("name").Value == name).FirstOrDefault()?.Element("value").Elements("array");
            if (getProperties != null && getProperties.Count() == 0)
            {
                getProperties = xmlElement.Where(x => x.Element("name").Value == name).Elements("value");
            }
            XElement[] returnPro;
            if (getProperties != null)
            {
                returnPro = getProperties.Elements("property").Elements(type).ToArray();
                if (returnPro != null && returnPro.Count() == 0)
                {
                    returnPro = getProperties.Elements(type).ToArray();
                }
            }
            else
            {
                returnPro = null;
            }
            return returnPro;
        }
    }
}
