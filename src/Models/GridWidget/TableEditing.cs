/*
 * Holds table-editing options for JSON output under lowercase names; editing starts enabled with
 * type "cell".
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using CyleRia.Models.Migration;
using CyleRia.Models.ScoreCardWidget;
namespace CyleRia.Models.GridWidget
{
    public class TableEditing
    {

        [JsonProperty("enabled")]
        public bool enabled { get; set; } = true;


        [JsonProperty("type")]
        public string type { get; set; } = "cell";

    }
}
