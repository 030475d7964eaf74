using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using CyleRia.Models;
using CyleRia.Models.Bindings;
using ICSharpCode.SharpZipLib.Zip;
using CyleRia.Classes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Dynamic;
using System.ComponentModel.DataAnnotations;

namespace CyleRia.Classes
{
	public static partial class ProjectMigration
    {
        #region Change Binding and Conditions Methods i
        private static ComponentItem CompoundGenericPropertyChanges(ComponentItem item, string property, string? property2 = null)
        {
			try
			{
                // Get the root-level property like "validationStatus"
                dynamic rootProperty = property2 != null ? item.properties[property][property2] : item.properties[property];

                // Prepare full property names for dot-notated binding paths
                string dotProperty = property2 == null ? property : $"{property}.{property2}";

                if (HasProperty(item.properties, dotProperty)
                    && !HasProperty(item.properties, dotProperty + ".conditionLogicType"))
                {
                    dynamic type = rootProperty.type;

                    dynamic status = rootProperty.status;

                    dynamic value = rootProperty.value;

                    dynamic ignoreCase = rootProperty.ignoreCase;

                    // Replace status with new format
                    rootProperty = new JObject();

                    rootProperty.conditionLogicType = "AND";

                    rootProperty.ignoreCase = ignoreCase;

                    JArray conditions = new JArray();

                    rootProperty.conditions = conditions;

                    JObject condition = new JObject()
                    {
                        new JProperty("type", type),
                        new JProperty("status", status),
                        new JProperty("value", value),
                        new JProperty("ignoreCase", ignoreCase)
                    };

                    conditions.Insert(0, condition);

                    Binding bindingStatus = item.bindings.FirstOrDefault(b => b.property == dotProperty + ".status");
                    Binding bindingValue = item.bindings.FirstOrDefault(b => b.property == dotProperty + ".value");

                    if (bindingStatus != null)
                    {
                        bindingStatus.property = dotProperty + ".conditions.0.status";
                    }

                    if (bindingValue != null)
                    {
                        bindingValue.property = dotProperty + ".conditions.0.value";
                    }
                }

                if (property2 == null)
                {
                    item.properties[property] = rootProperty;
                }
                else
                {
                    item.properties[property][property2] = rootProperty;
                }

                return item;
            }
			catch (Exception ex)
			{
				throw ex;
			}
        }
        #endregion Change
	}
}
