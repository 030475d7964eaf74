using Newtonsoft.Json;
using CyleRia.Models;
using LabelWidget = CyleRia.Models.LabelWidget.Label;
using Microsoft.AspNetCore.Http;
using CyleRia.Models.Migration;



namespace CyleRia.Classes
{
    public static partial class ProjectMigration
    {

        private static LabelWidget ProcessLegacySpinnerLabel(dynamic properties)
        {
            dynamic option = properties.label;
            option.enabled = false;
            LabelWidget label = new LabelWidget()
            {
                text = option.text
            };

            string placement = option.placement.Value as string;
            int increment = 0;
            switch (placement)
            {
                case "left":
                    increment = -10;

                    label.size.width = 100;
                    label.size.height = (int)properties.size.height.Value;
                    label.position.x = (int)properties.position.x.Value - label.size.width + increment;
                    label.position.y = (int)properties.position.y.Value;
                    label.font.align = "right";
                    label.font.verticalAlign = "middle";
                    break;
                case "right":
                    increment = 10;

                    label.size.width = 100;
                    label.size.height = (int)properties.size.height.Value;
                    label.position.x = (int)properties.position.x.Value + (int)properties.size.width.Value + increment;
                    label.position.y = (int)properties.position.y.Value;
                    label.font.align = "left";
                    label.font.verticalAlign = "middle";
                    break;
                case "top":

                    label.size.width = (int)properties.size.width.Value;
                    label.size.height = (int)properties.size.height.Value;
                    label.position.x = (int)properties.position.x.Value;
                    label.position.y = (int)properties.position.y.Value - label.size.height;
                    label.font.align = "center";
                    break;
                case "bottom":

                    label.size.width = (int)properties.size.width.Value;
                    label.size.height = (int)properties.size.height.Value;
                    label.position.x = (int)properties.position.x.Value;
                    label.position.y = (int)properties.position.y.Value + label.size.height;
                    label.font.align = "center";
                    label.font.verticalAlign = "bottom";
                    break;
            }

            label.font.weight = option.font.weight.Value;
            label.font.style = option.font.style.Value;
            label.font.decoration = option.font.decoration.Value;
            label.font.color[0].color = option.font.color[0].color.Value;
            label.font.color[0].alpha = (decimal)option.font.color[0].alpha.Value;
            label.font.color[0].ratio = (decimal)option.font.color[0].ratio.Value;
            label.font.size = (int)option.font.size.Value;
            label.font.family = option.font.family.Value;

            label.dynamicVisibility.status = properties.dynamicVisibility.status;
            label.dynamicVisibility.value = properties.dynamicVisibility.value;

            return label;
        }
    }
}
