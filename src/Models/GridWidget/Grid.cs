/*
 * Extends ScoreCard with a tableEditing setting, created with defaults so it starts non-null.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using CyleRia.Models.Migration;
using CyleRia.Models.ScoreCardWidget;
namespace CyleRia.Models.GridWidget
{
    public class Grid: ScoreCard
    {

        [JsonProperty("tableEditing")]
        public TableEditing tableEditing { get; set; } = new TableEditing();
        
    }
}
