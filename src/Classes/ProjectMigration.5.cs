using CyleRia.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using Color = CyleRia.Models.Color;
using System.Reflection.Metadata;


namespace CyleRia.Classes;

public static partial class ProjectMigration
{
    private static Models.LabelWidget.Label ProcessLegacyDropdownLabel(dynamic properties)
    {
        properties.title.enabled = false;
        Models.LabelWidget.Label label = new Models.LabelWidget.Label();
        label.text = properties.title.text;
        int paddingx=0;
        int paddingy=0;
        int dropDownWidth=0;
        switch (properties.title.position.Value) {
            case "left":
                dropDownWidth = (properties.dropDownWidth != null)? (int) properties.dropDownWidth.Value : 0;
                label.size.width = (int)properties.size.width.Value-dropDownWidth;
                label.size.height = (int)properties.size.height.Value;
                label.position.x = (int)properties.position.x.Value;
                label.position.y = (int)properties.position.y.Value;
                paddingx = 6;
                paddingy = 8;
                properties.position.x = properties.position.x + paddingx + label.size.width;
                break;
            case "right":
                dropDownWidth = (properties.dropDownWidth != null)? (int) properties.dropDownWidth.Value : 0;
                label.size.width = (int)properties.size.width.Value-dropDownWidth;
                label.size.height = (int)properties.size.height.Value;
                label.position.x = (int)properties.position.x.Value + (dropDownWidth != 0 ? dropDownWidth : (int)properties.size.width.Value);
                label.position.y = (int)properties.position.y.Value;
                paddingx = 6;
                paddingy = 8;
                break;
            case "top":
                 label.size.width = (int)properties.size.width.Value;
                 label.size.height = (int)properties.size.height.Value <= 60 ? (int)properties.size.height.Value : (int)properties.size.height.Value/2;
                 label.position.x = (int)properties.position.x.Value;
                 label.position.y = (int)properties.position.y.Value;
                 paddingx = 6;
                 paddingy = 6;
                 properties.position.y = label.position.y + label.size.height + paddingy;
                 break;
            case "bottom":
                label.size.width = (int)properties.size.width.Value;
                label.size.height = (int)properties.size.height.Value <= 60 ? (int)properties.size.height.Value : (int)properties.size.height.Value/2;
                label.position.x = (int)properties.position.x.Value;
                label.position.y = (int)properties.position.y.Value + ((int)properties.size.height.Value <= 60 ? (int)properties.size.height.Value/2 : (int)properties.size.height.Value/2);
                paddingx = 6;
                paddingy = 8;
                break;
        }
        label.position.x += paddingx;
        label.position.y += paddingy;

        label.font.weight = properties.title.font.weight.Value;
        label.font.style = properties.title.font.style.Value;
        label.font.decoration = properties.title.font.decoration.Value;
        label.font.color[0].color = properties.title.font.color[0].color.Value;
        label.font.color[0].alpha = (decimal)properties.title.font.color[0].alpha.Value;
        label.font.color[0].ratio = (decimal)properties.title.font.color[0].ratio.Value;
        label.font.size = (int)properties.title.font.size.Value;
        label.font.family = properties.title.font.family.Value;
        label.font.align = properties.title.font.align.Value;
        label.font.verticalAlign = properties.title.font.verticalAlign.Value;
        return label;
    }
}
