using System;
using System.Linq;

using CyleRia.Models.Bindings;
using CyleRia.Models;
using CyleRia;
using Newtonsoft.Json.Linq;

namespace CyleRia.Classes
{
    public static partial class ProjectMigration
    {
        #region Migration Pattern 

        private static ComponentItem ButtonDataInsertionToArray(ComponentItem item)
        {
            try
            {

                if (item.properties.dataInsertionSeries == null)
                {
                    var bindings = item.bindings.FirstOrDefault(binding => binding.property == "dataInsertion.sourceData");
                    if (bindings != null)
                    {
                        bindings.property = "dataInsertionSeries.series.0.sourceData";
                    }
                    var bindings1 = item.bindings.FirstOrDefault(binding => binding.property == "dataInsertion.destinationData");

                    if (bindings1 != null)
                    {
                        bindings1.property = "dataInsertionSeries.series.0.destinationData";
                    }

                    var dataInsertionSeriesItem = new WidgetDataInsertionSeriesItem
                        (
                        "Data Insertion 1",
                        item.properties.dataInsertion.sourceData,
                        item.properties.dataInsertion.destinationData
                        );

                    var dataInsertionSeries = new WidgetDataInsertionSeries(dataInsertionSeriesItem);

                    item.properties.Add("dataInsertionSeries", JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(dataInsertionSeries)));

                }

                return item;
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
    #endregion


}
