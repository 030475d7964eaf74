using Microsoft.EntityFrameworkCore.Diagnostics;
using Newtonsoft.Json;
using CyleRia.Classes;
using CyleRia.Models;
using CyleRia.Models.Migration;

namespace CyleRia.Classes
{
    public static partial class ProjectMigration
    {
        private static Models.LabelWidget.Label ProcessLegacySliderEndValue(dynamic properties)
        {
            properties.endVals.enabled = false;
            Models.LabelWidget.Label label = new Models.LabelWidget.Label
            {
                text = properties.endVals.value1
            };
            int padding = (int)(properties.endVals.padding ?? -(properties.endVals.padding < 0 ? -40 : 40));
            dynamic position = properties.position;
            dynamic size = properties.size;
            if (properties.orientation == "horizontal")
            {
                int handleSize = (int)properties.handle.size.Value;
                int barThickness = (int)properties.bar.thickness.Value;
                properties.size.width += handleSize;
                properties.position.x -= (int)Math.Ceiling(handleSize / 2m);
                label.size.width = 100;
                label.position.x = position.x + size.width + padding;
                int maxSize = Math.Max(handleSize, barThickness);
                label.size.height = (int)Math.Ceiling(properties.endVals.font.size.Value * 1.5);
                int offset = (int)Math.Ceiling(properties.minMax.font.size.Value * 1.5 + 5 + maxSize);
                label.position.y = position.y + offset - maxSize / 2 - label.size.height;
                if (!properties.minMax.enabled.Value)
                {
                    properties.position.y += properties.size.height / 2 - maxSize / 2;
                }
            }
            else
            {
                int handleSize = (int)properties.handle.size.Value;
                int barThickness = (int)properties.bar.thickness.Value;
                int maxSize = Math.Max(handleSize, barThickness);
                label.size.width = 100;
                label.position.x = position.x + Math.Ceiling(maxSize * 1.5) + 5 + padding;
                label.size.height = (int)Math.Ceiling(properties.endVals.font.size.Value * 1.5);
                label.position.y = position.y + size.height / 2 - label.size.height / 2;
            }
            label.font.weight = properties.endVals.font.weight.Value;
            label.font.style = properties.endVals.font.style.Value;
            label.font.decoration = properties.endVals.font.decoration.Value;
            label.font.color[0].color = properties.endVals.font.color[0].color.Value;
            label.font.color[0].alpha = (decimal)properties.endVals.font.color[0].alpha.Value;
            label.font.color[0].ratio = (decimal)properties.endVals.font.color[0].ratio.Value;
            label.font.size = (int)properties.endVals.font.size.Value;
            label.font.family = properties.endVals.font.family.Value;
            label.font.align = "left";
            label.font.verticalAlign = "middle";
            label.textFormatting = properties.textFormatting;
            label.dynamicVisibility.status = properties.dynamicVisibility.status;
            label.dynamicVisibility.value = properties.dynamicVisibility.value;
            return label;
        }

    }

}
