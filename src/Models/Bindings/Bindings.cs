using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyleRia.Models.Bindings
{
    /*
     * Bindings inside CyleRia model class (cyleria.json)
     * binding { 
     * type: binding type,
     * uuid: binding uuid,
     * property : bound property,
     * range : { alpha: binding name, cellRangeIndex: cell range UUID, sheetIndex : worksheet index}
     */
    public class Binding
    {
        public string type { get; set; }
        public string uuid { get; set; }
        public string property { get;set; }
        public bool? isDataSheet { get; set; }

        public BindingRange range { get; set; } = new BindingRange();

        public Binding DeepCopy(string newProperty, string? newUUID)
        {
            Binding binding = new Binding()
            {
                type = this.type,
                uuid = newUUID == null ? this.uuid : newUUID,
                property = newProperty == null ? this.property : newProperty,
                range = this.range.DeepCopy(),
                isDataSheet = this.isDataSheet
            };
            return binding;
        }
    }

    public class BindingRange
    {
        public string? alpha { get; set; } // data name
        public int sheetIndex { get; set; } = -1; // worksheet index ? uuid
        public List<int> cellRangeIndex { get; set; } = new List<int>(); // UUID
        public BindingRange DeepCopy()
        {
            BindingRange bindingRange = new BindingRange()
            {
                alpha = this.alpha,
                sheetIndex = sheetIndex,
                cellRangeIndex = new List<int>(this.cellRangeIndex)
            };
            return bindingRange;
        }
    }
}
