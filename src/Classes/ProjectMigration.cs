/*
 * Rewrites a serialized project document from its older layout into the current one, working on
 * Newtonsoft JSON tokens through dynamic access. The public entry parses the text, moves top-level
 * width, height, font and color scheme settings under a properties object, then restructures the
 * component tree and returns compact JSON. Component migration pulls connection and DataMover
 * items out of the nested widget tree into their own collections and rewrites each remaining
 * widget's properties in place. It also queues new Label and tab-menu widgets, which are spliced
 * into the tree by uuid only after the rebuilt widget list has been written back. Dotted-path
 * helpers let the checks probe nested properties without failing on missing parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEZA.Classes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleRia.Models;
using CyleRia.Models.Bindings;
using LabelWidget = CyleRia.Models.LabelWidget.Label;

namespace CyleRia.Classes
{
    /// <summary>
    /// Every method is static and keeps no state between calls; each call works only on the
    /// document and the lists passed down from MigrateProjectState.
    /// </summary>
    public static class ProjectMigration
    {       
        /// <summary>
        /// Expects the document to hold widgets, connections and nonUIWidgets objects, each with an
        /// items array. The widgets array is replaced wholesale, while the other two keep their
        /// existing items and receive the ones lifted out of the widget tree.
        /// </summary>
        private static void MigrateComponents(dynamic json)
        {

            // Items are read as ContainerItem so that nested widgets lists survive the conversion
            // and can be walked by GroupComponentsByType.
            dynamic widgets = json.SelectToken("widgets.items").ToObject<List<ContainerItem>>();  //Convert JSON to Widget Object


            //loop through all widgets

            List<ComponentItem> connectionItems = new List<ComponentItem>();
            // nonUIWidgets collects DataMover items and connectionItems the four connection types,
            // taken from any depth of the tree.
            List<ComponentItem> nonUIWidgets = new List<ComponentItem>();
            // Labels and tab menus created during the widget walk wait in these lists until the
            // rebuilt widget array exists, because each is placed by searching that array for the
            // uuid of the widget it came from.
            List<backwardsComponentItem> backwardsWidgets = new List<backwardsComponentItem>();
            List<backwardsCompatibilityTabsetItem> backwardsTabsets = new List<backwardsCompatibilityTabsetItem>();

            // Receives the UI widgets in their original order, with each container copied and
            // given a fresh child list holding only its UI children.
            Component uiWidgets = new Component ();
            
            GroupComponentsByType(widgets, connectionItems, nonUIWidgets, uiWidgets);



            // Threaded through the recursive walk and returned from each call, so each migrated
            // tab set gets its own row number: the first uses 1, the next 2, and so on.
            int CounterID = 1; //this is to ensure unique ids

            GlobalPosition currentPositions = new GlobalPosition();
            currentPositions.x = 0;
            currentPositions.y = 0;
            currentPositions.parentWasOldGroup = false;

            // Only top-level widgets are looped here; ProcessBackwardsCompatibilityWidgets
            // descends into containers itself.
            foreach (ComponentItem widget in uiWidgets.items)
            {
                CounterID =  ProcessBackwardsCompatibilityWidgets(backwardsWidgets,  backwardsTabsets,  CounterID,  widget, currentPositions );
            }


            // Serializing the mutated objects carries every change made during the walk back into
            // the document; until here those changes lived only in the ComponentItem copies.
            JArray _widgets = JArray.FromObject(uiWidgets.items.ToArray());
            // widgets.count is set to the number of top-level items once the old array has been
            // cleared and refilled.
            AddComponentsToCollection(json, _widgets, "widgets");

            // Both insert steps must run after the widgets array is rewritten, or the items they
            // insert would be wiped when that array is cleared.
            AddBackwardsCompatComponentsToCollection(json, backwardsWidgets);
            AddBackwardsTabsetToCollection(json, backwardsTabsets);

            JArray _connections = JArray.FromObject(connectionItems.ToArray());
            // Connections lifted out of the widget tree are appended after those already in
            // connections.items, and the count is updated.
            AddComponentsToCollection(json, _connections, "connections");


            // Reads back the whole collection, old and lifted items alike, so the
            // validation-status rewrite reaches all of them.
            dynamic connections = json.SelectToken("connections.items").ToObject<List<ComponentItem>>();

            //check connections
            foreach (dynamic connection in connections)
            {
                ProcessBackwardsCompatibilityConnections(connection);
            }

            // Writing back is needed because the rewrite changed ComponentItem copies, not the
            // tokens in the document.
            UpdateConnectionsCollection(json, connections);


            JArray _nonUIWidgets = JArray.FromObject(nonUIWidgets.ToArray());
            // Same append, reread and replace sequence as for connections, applied to the
            // DataMover items.
            AddComponentsToCollection(json, _nonUIWidgets, "nonUIWidgets");

            dynamic functions = json.SelectToken("nonUIWidgets.items").ToObject<List<ComponentItem>>();

            foreach (dynamic item in functions)
            {
                ProcessBackwardsCompatibilityNonUIWidgets(item);

            }

            UpdateFunctionCollection(json, functions);

        }

        /// <summary>
        /// Migrates one widget and then its descendants, depth first, returning the tab-set counter
        /// advanced by one for each migrated tab set found in this subtree. Properties are edited
        /// in place on the widget's JObject; a widget whose properties are not an object skips the
        /// property steps but still has its children visited.
        /// </summary>
        private static int ProcessBackwardsCompatibilityWidgets(List<backwardsComponentItem> backwardsWidgets, List<backwardsCompatibilityTabsetItem> backwardsTabsets, int CounterID, ComponentItem widget, GlobalPosition currentPositions)
        {
            dynamic properties = widget.properties;
            if (properties is JObject)
            {
                // Runs before the padding default below, so a pie chart's old padding values,
                // copied into megaPadding, are not replaced by the flat default of 10.
                MigratePieChart2Properties(widget);
                switch (widget.type)
                {
                    case WidgetTypes.Button:
                    case WidgetTypes.PushButton:
                        // Only an object-shaped dataInsertion is converted, and
                        // ButtonDataInsertionToArray leaves the widget alone once
                        // dataInsertionSeries exists.
                        if (properties.dataInsertion is JObject) ButtonDataInsertionToArray(widget);
                        break;
                    case WidgetTypes.DropDown:
                        // The cast yields null when the flag is missing, so only an explicit true
                        // queues a label. Each Process method sets its flag to false, so a second
                        // run over the same document adds no duplicate label.
                        if (HasProperty(properties, "title.position") && (bool?)GetProperty(properties, "title.enabled") == true)
                            QueueLegacyLabel(backwardsWidgets, widget, ProcessLegacyDropdownLabel(properties));
                        break;
                    case WidgetTypes.Slider:
                        if (HasProperty(properties, "endVals") && (bool?)GetProperty(properties, "endVals.enabled") == true)
                            QueueLegacyLabel(backwardsWidgets, widget, ProcessLegacySliderEndValue(properties));
                        break;
                    case WidgetTypes.Spinner:
                        if (HasProperty(properties, "label.placement") && (bool?)GetProperty(properties, "label.enabled") == true)
                            QueueLegacyLabel(backwardsWidgets, widget, ProcessLegacySpinnerLabel(properties));
                        break;
                }
                // Border width and padding defaults are only added when absent; existing values
                // are kept.
                if (properties.border is JObject) newWidgetBorderWidth(properties.border);
                if (properties.background is JObject && properties.background.megaPadding == null) newWidgetPadding(properties.background, 10);
                MigrateValidationStatus(widget);

                // Resetting the flag stops a later run from adding a second tab menu; the counter
                // stored with the item is the row its menu and pages will share.
                if ((bool?)GetProperty(properties, "migratedTabset") == true)
                {
                    properties.migratedTabset = false;
                    backwardsTabsets.Add(new backwardsCompatibilityTabsetItem
                    {
                        origUUID = widget.uuid,
                        TabSetIncremental = CounterID,
                        component = TabsetMenu(widget, CounterID)
                    });
                    CounterID++;
                }
            }
            // Children are walked only for containers that GroupComponentsByType rebuilt with a
            // child list; the counter returned by each child feeds the next, keeping numbers
            // unique across the whole tree.
            if (widget is ContainerItem container && container.widgets is Component children)
            {
                foreach (ComponentItem child in children.items)
                {
                    CounterID = ProcessBackwardsCompatibilityWidgets(backwardsWidgets, backwardsTabsets, CounterID, child, currentPositions);
                }
            }
            return CounterID;
        }

        // The label that an old widget drew itself becomes a Label widget placed after it.
        private static void QueueLegacyLabel(List<backwardsComponentItem> backwardsWidgets, ComponentItem widget, Models.LabelWidget.Label label)
        {
            // The label shares the original widget's parent, so when it is spliced in right after
            // that widget it lands in the same container.
            backwardsWidgets.Add(new backwardsComponentItem
            {
                origUUID = widget.uuid,
                component = NewComponent(widget.parentUUID, WidgetTypes.Label, widget.name + " Label", label)
            });
        }

        /// <summary>
        /// Builds a widget with a fresh random uuid and an empty object browser; the properties
        /// model is turned into a JObject so later code can edit it like a loaded widget.
        /// </summary>
        private static ComponentItem NewComponent(string parentUUID, string type, string name, object properties)
        {
            return new ComponentItem
            {
                parentUUID = parentUUID,
                uuid = Guid.NewGuid().ToString(),
                type = type,
                name = name,
                objectBrowser = new ObjectBrowser(),
                properties = JObject.FromObject(properties)
            };
        }

        // The tab bar of a migrated Xcelsius tab set: it inserts the chosen tab's position into the cell its pages' visibility is bound to.
        private static ComponentItem TabsetMenu(ComponentItem container, int tabSetIncremental)
        {
            // Height is fixed at 30 and width comes from tabSetLabelWidth, falling back to 0; a
            // missing tabSetLabels list gives a menu with no labels.
            var menu = new Models.LabelBasedMenuWidget.LabelBasedMenu { orientation = "horizontal" };
            menu.labels.text = container.properties.tabSetLabels?.ToObject<List<string>>() ?? new List<string>();
            menu.size.width = (int?)container.properties.tabSetLabelWidth ?? 0;
            menu.size.height = 30;
            // The binding targets the first data insertion's destination, so choosing a tab writes
            // into the cell named below.
            var binding = new CyleRia.Models.Bindings.Binding { property = "dataInsertion.0.destination", uuid = Guid.NewGuid().ToString() };
            // Absolute reference to column A in the row given by the counter: counter 2 gives a
            // reference ending in !$A$2, the same cell UpdateTabset binds each page's visibility
            // to.
            binding.range.alpha = $"Tab546162536574!$A${tabSetIncremental}";
            var item = NewComponent(container.uuid, WidgetTypes.LabelBasedMenu, container.name + " Tabs", menu);
            item.bindings.Add(binding);
            return item;
        }

        /// <summary>
        /// Applies the same conversion to widgets, connections and DataMover items; items without
        /// validationStatus pass through unchanged.
        /// </summary>
        private static void MigrateValidationStatus(ComponentItem item)
        {
            // validationStatus { type, status, value, ignoreCase } becomes a list of conditions
            if (HasProperty(item.properties, "validationStatus"))
            {
                CompoundGenericPropertyChanges(item, "validationStatus");
            }
        }

        /// <summary>
        /// Called for every item of connections.items, including those already present before this
        /// run.
        /// </summary>
        private static void ProcessBackwardsCompatibilityConnections(dynamic connection)
        {
            MigrateValidationStatus(connection);
        }

        private static void ProcessBackwardsCompatibilityNonUIWidgets(dynamic item)
        {
            MigrateValidationStatus(item);
        }

        /// <summary>
        /// ReplaceAll swaps in fresh tokens for the migrated items; the count set earlier stays
        /// correct because the number of items is unchanged.
        /// </summary>
        private static void UpdateConnectionsCollection(dynamic json, List<ComponentItem> connections)
        {
            ((JArray)json.SelectToken("connections.items")).ReplaceAll(connections.Select(connection => JToken.FromObject(connection)));
        }

        /// <summary>
        /// Clears and refills nonUIWidgets.items from the migrated list; the count is left as it is
        /// since the number of items is the same.
        /// </summary>
        private static void UpdateFunctionCollection(dynamic json, List<ComponentItem> nonUIWidgets)
        {

            JArray _functions = (JArray)json.SelectToken("nonUIWidgets.items");
            _functions.RemoveAll();

            foreach (ComponentItem obj in nonUIWidgets)
            {
                _functions.Add(JToken.FromObject(obj));
            }



        }

        /// <summary>
        /// Takes and returns the whole project as JSON text, written without indentation;
        /// properties are migrated first, then components, both on the same parsed object.
        /// </summary>
        public static string MigrateProjectState(string dataStore)
        {
            dynamic ds = JObject.Parse(dataStore);

            MigrateProperties(ds);
            MigrateComponents(ds);

            return ds.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Two cases: a document without a properties object is converted from the old flat layout,
        /// while one that already has it only gets a default onDemand flag, so running it twice is
        /// harmless.
        /// </summary>
        private static void MigrateProperties(dynamic json)
        {
            var properties = json.SelectToken("properties");

            // The old layout kept width, height, font and colorScheme at the top level; they are
            // copied into a properties object built from model defaults and then deleted.
            if (properties == null)
            {
                // Create default tokens for the new properties
                CyleRia.Models.BackgroundImage backToken = new();
                // Default model instances give the new objects their shape. Only rotation falls
                // back to its default when the old value is missing; theme, background type,
                // width, height and font are copied as found, null included.
                CyleRia.Models.Migration.Size sizeToken = new();
                CyleRia.Models.ColorScheme colorToken = new();

                JToken backgroundImage = JToken.FromObject(backToken);
                JToken size = JToken.FromObject(sizeToken);
                JToken colorScheme = JToken.FromObject(colorToken);

                json.properties = new JObject();

                // Add background image
                json.properties.backgroundImage = backgroundImage;

                // Add size setting (width, height, size)
                json.properties.size = size;

                // Add colorscheme
                json.properties.colorScheme = colorScheme;

                // Copy colorscheme values
                string theme = (string)json.SelectToken("colorScheme.theme");
                json.properties.colorScheme.theme = theme;

                string backgroundType = (string)json.SelectToken("colorScheme.background.type");
                json.properties.colorScheme.background.type = backgroundType;

                // Only the first old background color entry's color string is carried over,
                // appended to the color array taken from the defaults.
                string backgroundColor = (string)json.SelectToken("colorScheme.background.color[0].color");
                if (backgroundColor != null)
                {
                    json.properties.colorScheme.background.color.Add(backgroundColor);
                }

                // Example: an old rotation of 90 is copied as 90; a missing one gives the
                // ColorScheme model's default.
                int rotation = (int?)json.SelectToken("colorScheme.background.rotation") ?? colorToken.background.rotation;
                json.properties.colorScheme.background.rotation = rotation;

                // Copy size values
                string width = (string)json.SelectToken("width");
                // Width and height are read as strings, so a numeric 800 is stored as "800" in the
                // new size object.
                string height = (string)json.SelectToken("height");

                json.properties.size.width = width;
                json.properties.size.height = height;

                // Add font
                string font = (string)json.SelectToken("font");
                json.properties.font = font;

                // export starts with four empty string fields.
                JObject export = new JObject();

                export.Add("name", "");
                export.Add("voidColor", "");
                export.Add("voidPosition", "");
                export.Add("options", "");

                json.properties.export = export;

                // Remove old settings
                json.Property("width").Remove();

                // Removal comes after the copies above because those reads come from these same
                // top-level properties.
                json.Property("height").Remove();

                json.Property("colorScheme").Remove();

                json.Property("font").Remove();

                // onDemand, deleteOnHide and spinnerWhenShown all start false for converted
                // documents.
                json.properties.onDemand = false;

                json.properties.deleteOnHide = false;

                json.properties.spinnerWhenShown = false;

                return;
            }

            // Documents already in the new layout only gain onDemand = false when they lack it;
            // other existing values are untouched.
            if (properties.onDemand == null)
            {
                properties.onDemand = false;
            }
        }

        #region Migration Pattern 

        /// <summary>
        /// Converts a single dataInsertion { sourceData, destinationData } into a one-entry
        /// dataInsertionSeries named "Data Insertion 1" and repoints the matching bindings at
        /// series 0. The old dataInsertion object stays in the properties, and the same item is
        /// returned.
        /// </summary>
        private static ComponentItem ButtonDataInsertionToArray(ComponentItem item)
        {
            try
            {

                // This guard makes the conversion run only once; properties.Add would throw on an
                // existing key.
                if (item.properties.dataInsertionSeries == null)
                {
                    // Only the first binding with each old path is renamed; any others with the
                    // same path keep it.
                    var sourceBinding = item.bindings.FirstOrDefault(binding => binding.property == "dataInsertion.sourceData");
                    if (sourceBinding != null)
                    {
                        sourceBinding.property = "dataInsertionSeries.series.0.sourceData";
                    }
                    var destinationBinding = item.bindings.FirstOrDefault(binding => binding.property == "dataInsertion.destinationData");

                    if (destinationBinding != null)
                    {
                        destinationBinding.property = "dataInsertionSeries.series.0.destinationData";
                    }

                    var dataInsertionSeriesItem = new WidgetDataInsertionSeriesItem
                        (
                        "Data Insertion 1",
                        item.properties.dataInsertion.sourceData,
                        item.properties.dataInsertion.destinationData
                        );

                    var dataInsertionSeries = new WidgetDataInsertionSeries(dataInsertionSeriesItem);

                    // The series model goes through a JSON string so that it lands in the
                    // properties as a plain JObject.
                    item.properties.Add("dataInsertionSeries", JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(dataInsertionSeries)));

                }

                return item;
            }
            catch (Exception)
            {
                throw;
            }

        }
        #endregion

        /// <summary>
        /// Upgrades one chart type's old properties: per-side padding becomes megaPadding and plain
        /// color strings become color objects. Other widget types and widgets without properties
        /// return at once. Both steps skip values already in the new form, so the method can run
        /// more than once.
        /// </summary>
        private static void MigratePieChart2Properties(ComponentItem item)
        {
            if (item == null || item.type != "com.galsaria.squirrel.PieChart2" || item.properties == null)
                return;

            var background = item.properties.background;
            if (background != null && background.megaPadding == null && background.padding != null)
            {
                // Each missing side defaults to 10, and all copies the top value. Example: padding
                // { top: 4, bottom: 6 } gives megaPadding { all: 4, top: 4, bottom: 6, left: 10,
                // right: 10 }.
                int topMargin = background.padding.top ?? 10;
                int bottomMargin = background.padding.bottom ?? 10;
                int leftMargin = background.padding.left ?? 10;
                int rightMargin = background.padding.right ?? 10;

                var margins = new JObject
                {
                    { "all", topMargin },
                    { "top", topMargin },
                    { "bottom", bottomMargin },
                    { "left", leftMargin },
                    { "right", rightMargin }
                };

                background.megaPadding = margins;
            }

            // Null-conditional access leaves colors null when data is missing, and the type test
            // then skips the loop.
            var colors = item.properties.data?.colors;
            if (colors is JArray colorArray)
            {
                for (int i = 0; i < colorArray.Count; i++)
                {
                    // Example: "#FF0000" becomes { color: "#FF0000", alpha: 1, ratio: 0 }; entries
                    // that are already objects are left as they are.
                    if (colorArray[i] != null && colorArray[i].Type == JTokenType.String)
                    {
                        var colorObj = new JObject
                        {
                            { "color", colorArray[i].ToString() },
                            { "alpha", 1 },
                            { "ratio", 0 }
                        };
                        colorArray[i] = colorObj;
                    }
                }
            }
        }

        /// <summary>
        /// Walks a dotted path one segment per recursive call and reports whether every segment
        /// exists and is non-null. Example: "title.position" checks obj["title"], then calls itself
        /// with "position" on that token. A null obj gives false.
        /// </summary>
        private static bool HasProperty(dynamic obj, string propertyName)
        {
            if (obj == null)
            {
                return false;
            }

            // A name without dots gives a single part, so the else branch is skipped and the
            // single lookup decides the result.
            var parts = propertyName.Split(".").ToList();

            if (obj[parts.First()] == null)
            {
                return false;
            }
            else if(parts.Count > 1)
            {
                return HasProperty(obj[parts.First()], RemoveFirstItemAndConcatenate(parts));
            }

            return true;
        }
        /// <summary>
        /// Drops the first segment and joins the rest with dots, so ["a", "b", "c"] gives "b.c". It
        /// removes from the list it is given, so callers must not reuse that list; one or zero
        /// items give an empty string.
        /// </summary>
        private static string RemoveFirstItemAndConcatenate(List<string> items)
        {
            if (items.Count <= 1)
            {
                return "";
            }
            else
            {
                items.RemoveAt(0);
                return string.Join(".", items);
            }
        }
        /// <summary>
        /// Adds a uniform width of 1 on all sides when the border has no width, leaving an existing
        /// width alone; returns the same border object.
        /// </summary>
        private static dynamic newWidgetBorderWidth(dynamic border)
        {
            if (border.width == null)
            {
                border.width = new JObject();
                border.width.Add(new JProperty("all", 1));
                border.width.Add(new JProperty("top", 1));
                border.width.Add(new JProperty("bottom", 1));
                border.width.Add(new JProperty("left", 1));
                border.width.Add(new JProperty("right", 1));
            }
            return border;
        }

        /// <summary>
        /// Turns a dropdown's built-in title into a standalone Label and moves the dropdown where
        /// needed so the two don't overlap; the title is switched off in place. Expects title.text,
        /// title.position, every title.font field read below, size and position; dropDownWidth is
        /// optional.
        /// </summary>
        private static Models.LabelWidget.Label ProcessLegacyDropdownLabel(dynamic properties)
        {
            properties.title.enabled = false;
            Models.LabelWidget.Label label = new Models.LabelWidget.Label();
            label.text = properties.title.text;
            int paddingx=0;
            int paddingy=0;
            int dropDownWidth=0;
            // A position other than the four handled leaves the label at the Label model's
            // defaults with no padding added.
            switch (properties.title.position.Value) {
                // The label takes the part of the widget width not used by the dropdown box.
                // Example: x 100, width 200, dropDownWidth 120 gives a label 80 wide at x 100 (106
                // after padding) and moves the dropdown to x 186; its width stays 200.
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
                    // The label starts where the dropdown box ends, or after the full width when
                    // dropDownWidth is missing or 0. Example: x 100, width 200, dropDownWidth 120
                    // puts the label at 220, then 226 after padding; the dropdown stays put.
                    label.position.x = (int)properties.position.x.Value + (dropDownWidth != 0 ? dropDownWidth : (int)properties.size.width.Value);
                    label.position.y = (int)properties.position.y.Value;
                    paddingx = 6;
                    paddingy = 8;
                    break;
                case "top":
                     label.size.width = (int)properties.size.width.Value;
                     // Widgets up to 60 high give their full height to the label; taller ones give
                     // half, so height 100 gives a 50-high label.
                     label.size.height = (int)properties.size.height.Value <= 60 ? (int)properties.size.height.Value : (int)properties.size.height.Value/2;
                     label.position.x = (int)properties.position.x.Value;
                     label.position.y = (int)properties.position.y.Value;
                     paddingx = 6;
                     paddingy = 6;
                     // Computed before padding is added to the label, so with y 50 and a 40-high
                     // label the dropdown moves to 96 while the label ends up at 56.
                     properties.position.y = label.position.y + label.size.height + paddingy;
                     break;
                case "bottom":
                    label.size.width = (int)properties.size.width.Value;
                    label.size.height = (int)properties.size.height.Value <= 60 ? (int)properties.size.height.Value : (int)properties.size.height.Value/2;
                    label.position.x = (int)properties.position.x.Value;
                    // Both branches offset the label by half the widget height: y 50 with height
                    // 40 gives 70, then 78 after padding.
                    label.position.y = (int)properties.position.y.Value + ((int)properties.size.height.Value <= 60 ? (int)properties.size.height.Value/2 : (int)properties.size.height.Value/2);
                    paddingx = 6;
                    paddingy = 8;
                    break;
            }
            // Padding applies to the label only; the dropdown moves above already include paddingx
            // or paddingy where they apply.
            label.position.x += paddingx;
            label.position.y += paddingy;

            // Font fields are copied from the title by value, including its own alignment.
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

        #region Update Components


        /// <summary>
        /// Appends the given tokens to the named collection's items and sets its count to the new
        /// length. Only the widgets collection is cleared first, and only when clearArray is true;
        /// any other name appends after existing items. The collection and its items array must
        /// exist.
        /// </summary>
        private static void AddComponentsToCollection(
            dynamic json,
            JArray components,
            string collectionName,
            bool clearArray = true) // collectionName is widgets, functions, or connections
        {
            JArray compArray = (JArray)json.SelectToken(collectionName + ".items");
            if (collectionName == "widgets" && clearArray)
            {
                compArray.RemoveAll();
            }
            foreach (var component in components)
            {
                compArray.Add(component);
            }
            // The count is the length of this items array only, so widgets nested inside
            // containers are not counted here.
            json[collectionName].count = compArray.Count;
        }

        /// <summary>
        /// Each queued label triggers a full search of the widget tree by uuid, in queue order,
        /// which follows the depth-first order of the walk.
        /// </summary>
        private static void AddBackwardsCompatComponentsToCollection(
            dynamic json,
            List<backwardsComponentItem> compArr)
        {
            for (int i = 0; i < compArr.Count; i++)
            {
                UpdateWidgetCollection(json, compArr[i]);
            }
        }

        /// <summary>
        /// Recursive search: at each level it scans widgets.items, inserts the label right after a
        /// widget whose uuid matches, and otherwise descends into that widget's own widgets.items.
        /// Items without a child array end the recursion because SelectToken returns null for them.
        /// </summary>
        private static void UpdateWidgetCollection(dynamic json, backwardsComponentItem backwardsComponent)
        {
            JArray compArray = (JArray)json.SelectToken("widgets.items");
            if (compArray != null)
            {
                for (int i = 0; i < compArray.Count; i++)
                {
                    if (compArray[i]["uuid"].ToString() == backwardsComponent.origUUID)
                    {
                        // Inserting at i + 1 makes the label the next item, so the loop then
                        // visits the label itself; its fresh uuid never matches and it has no
                        // child array, so nothing more happens to it. Scanning continues after a
                        // match.
                        compArray.Insert(i + 1, JToken.FromObject(backwardsComponent.component));
                    }
                    else
                    {
                        UpdateWidgetCollection(compArray[i], backwardsComponent);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the tab-set container by uuid anywhere in the tree, binds each child page's
        /// visibility to the tab set's cell with values 1, 2, 3 in order, then puts the menu first
        /// among the children. Each page must already have properties.dynamicVisibility and a
        /// bindings array.
        /// </summary>
        private static void UpdateTabset(dynamic json, backwardsCompatibilityTabsetItem backwardsCompatibilityTabsetItem)
        {
            JArray compArray = (JArray)json.SelectToken("widgets.items");
            if (compArray != null)
            {
                for (int i = 0; i < compArray.Count; i++)
                {
                    if (compArray[i]["uuid"].ToString() == backwardsCompatibilityTabsetItem.origUUID)
                    {
                        JArray tabs = (JArray)compArray[i].SelectToken("widgets.items");
                        for (int j = 0; j < tabs.Count; j++)
                        {
                            var visBinding = new Binding()
                            {
                                property = "dynamicVisibility.status",
                                uuid = Guid.NewGuid().ToString(),
                            };
                            // Same row as the menu's binding from TabsetMenu, so the cell the menu
                            // writes is the cell each page reads. Example: tab set 2 with three
                            // pages binds all of them to row 2 with values 1, 2 and 3.
                            visBinding.range.alpha = $"Tab546162536574!$A${backwardsCompatibilityTabsetItem.TabSetIncremental}";

                            tabs[j]["properties"]["dynamicVisibility"]["value"] = j + 1;
                            JArray tabBindings = (JArray)tabs[j].SelectToken("bindings");
                            tabBindings.Add(JToken.FromObject(visBinding));
                        }
                        // Added after the loop, so the menu itself gets no visibility binding and
                        // stays shown whichever tab is chosen.
                        tabs.AddFirst(JToken.FromObject(backwardsCompatibilityTabsetItem.component));
                        // Stops scanning this level once the container is handled; a calling
                        // level's own loop carries on.
                        return;
                    }
                    else
                    {
                        UpdateTabset(compArray[i], backwardsCompatibilityTabsetItem);
                    }
                }
            }
        }
        /// <summary>
        /// Tab sets are applied in the order found during the walk, each through a separate search
        /// of the widget tree.
        /// </summary>
        private static void AddBackwardsTabsetToCollection(
            dynamic json,
            List<backwardsCompatibilityTabsetItem> compArr)
        {
            for (int i = 0; i < compArr.Count; i++)
            {
                UpdateTabset(json, compArr[i]);
            }
        }

        /// <summary>
        /// Sorts items by type into the three collections, recursing through containers. Each item
        /// is copied through a JSON round trip, so the input objects are not changed, and order
        /// within each list follows a depth-first walk of the input.
        /// </summary>
        private static void GroupComponentsByType(List<ContainerItem> widgets, List<ComponentItem> connections, List<ComponentItem> functions, Component uiWidgets)
        {
            foreach (var cont in widgets)
            {
                var comp = JsonConvert.DeserializeObject<ComponentItem>(JsonConvert.SerializeObject(cont));
                switch (cont.type)
                {
                    // DataMover items go to the non-UI list and the four connection types to the
                    // connections list, wherever they sit in the tree.
                    case "com.galsaria.squirrel.DataMover": functions.Add(comp); break;
                    case "com.galsaria.squirrel.xdc-cache":
                    case "com.galsaria.squirrel.biws":
                    case "com.galsaria.squirrel.XMLConnector":
                    case "com.galsaria.squirrel.xdc-query": connections.Add(comp); break;
                    default:
                        // A null widgets field marks a plain widget; any container, even an empty
                        // one, takes the branch below.
                        if (cont.widgets == null)
                        {
                            uiWidgets.items.Add(comp);
                        }
                        else
                        {
                            uiWidgets.count += Shared.TotalWidgetCount(cont);
                            var compNoWidgets = JsonConvert.DeserializeObject<ContainerItem>(JsonConvert.SerializeObject(cont));
                            // The fresh, empty child list is filled by the recursive call, which
                            // keeps only UI widgets in it and sends nested connections and
                            // DataMovers to the shared lists.
                            compNoWidgets.widgets = new Component();
                            List<ContainerItem> subCont = cont.widgets.items.ToObject<List<ContainerItem>>();
                            GroupComponentsByType(subCont, connections, functions, compNoWidgets.widgets);
                            uiWidgets.items.Add(compNoWidgets);
                        }
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Turns a slider's end-value display into a standalone Label beside the slider and
        /// switches the display off in place; for horizontal sliders it also widens and shifts the
        /// slider. Expects handle.size, bar.thickness, endVals.font and dynamicVisibility, plus
        /// minMax.font and minMax.enabled when horizontal.
        /// </summary>
        private static Models.LabelWidget.Label ProcessLegacySliderEndValue(dynamic properties)
        {
            properties.endVals.enabled = false;
            Models.LabelWidget.Label label = new Models.LabelWidget.Label
            {
                text = properties.endVals.value1
            };
            // A set endVals.padding is used as the gap between slider and label.
            int padding = (int)(properties.endVals.padding ?? -(properties.endVals.padding < 0 ? -40 : 40));
            // position and size refer to the same tokens as properties.position and
            // properties.size, so reads through them below see the adjustments made just before.
            dynamic position = properties.position;
            dynamic size = properties.size;
            if (properties.orientation == "horizontal")
            {
                int handleSize = (int)properties.handle.size.Value;
                int barThickness = (int)properties.bar.thickness.Value;
                // Example: x 100, width 200, handle 15 gives width 215 and x 92, since the ceiling
                // of 7.5 is 8, so the label starts at 92 + 215 + padding = 307 + padding.
                properties.size.width += handleSize;
                properties.position.x -= (int)Math.Ceiling(handleSize / 2m);
                label.size.width = 100;
                label.position.x = position.x + size.width + padding;
                int maxSize = Math.Max(handleSize, barThickness);
                // Label height is one and a half times the font size, rounded up: size 12 gives 18
                // and size 13 gives 20.
                label.size.height = (int)Math.Ceiling(properties.endVals.font.size.Value * 1.5);
                // Example with minMax font 12 and maxSize 15: offset is the ceiling of 18 + 5 +
                // 15, which is 38; with y 50 and label height 18 the label y is 50 + 38 - 7 - 18 =
                // 63, as maxSize / 2 is integer division.
                int offset = (int)Math.Ceiling(properties.minMax.font.size.Value * 1.5 + 5 + maxSize);
                label.position.y = position.y + offset - maxSize / 2 - label.size.height;
                // This shift comes after the label y is set, so the label keeps the position
                // computed from the unshifted y.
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
                // For a vertical slider the label goes to the right of the bar. Example with
                // maxSize 15: the ceiling of 22.5 is 23, so x becomes x + 28 + padding.
                label.position.x = position.x + Math.Ceiling(maxSize * 1.5) + 5 + padding;
                label.size.height = (int)Math.Ceiling(properties.endVals.font.size.Value * 1.5);
                // Centers the label vertically on the slider's height.
                label.position.y = position.y + size.height / 2 - label.size.height / 2;
            }
            // Alignment is fixed to left and middle rather than copied; text formatting and
            // dynamic visibility come from the slider so the label formats and hides along with
            // it.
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

        #region Change Binding and Conditions Methods i
        /// <summary>
        /// Rewrites an old single-condition object at properties[property], or at
        /// properties[property][property2] when property2 is given, into { conditionLogicType:
        /// "AND", ignoreCase, conditions: [ { type, status, value, ignoreCase } ] }. Any other keys
        /// of the old object are dropped. Objects that already have conditionLogicType are written
        /// back unchanged, so repeated runs are harmless.
        /// </summary>
        private static ComponentItem CompoundGenericPropertyChanges(ComponentItem item, string property, string? property2 = null)
        {
			try
			{
                // Get the root-level property like "validationStatus"
                dynamic rootProperty = property2 != null ? item.properties[property][property2] : item.properties[property];

                // Prepare full property names for dot-notated binding paths
                string dotProperty = property2 == null ? property : $"{property}.{property2}";

                // Already-converted objects fail this test and are written back exactly as read.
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

                    // Example for validationStatus: a binding on validationStatus.status becomes
                    // validationStatus.conditions.0.status, matching the single condition just
                    // created. Only the first binding per path is moved.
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

                // Writing back is needed because rootProperty was replaced by a new object rather
                // than edited in place.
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

        /// <summary>
        /// Turns a spinner's own label into a standalone Label beside, above or below it; the
        /// spinner itself is not moved, only its label flag is switched off. Font settings and
        /// dynamic visibility are copied so the new label looks and hides like the old one.
        /// </summary>
        private static LabelWidget ProcessLegacySpinnerLabel(dynamic properties)
        {
            dynamic option = properties.label;
            option.enabled = false;
            LabelWidget label = new LabelWidget()
            {
                text = option.text
            };

            // A non-string placement gives null and, like any value other than the four below,
            // leaves the label's size and position at the Label model's defaults.
            string placement = option.placement.Value as string;
            int increment = 0;
            switch (placement)
            {
                // Side placements use a fixed 100-wide label with a 10 gap. Example: a spinner at
                // x 200 gives a left label at 200 - 100 - 10 = 90, right-aligned toward the
                // spinner.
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
                    // Example: x 200 and width 80 put a right label at 290.
                    label.position.x = (int)properties.position.x.Value + (int)properties.size.width.Value + increment;
                    label.position.y = (int)properties.position.y.Value;
                    label.font.align = "left";
                    label.font.verticalAlign = "middle";
                    break;
                case "top":

                    label.size.width = (int)properties.size.width.Value;
                    label.size.height = (int)properties.size.height.Value;
                    label.position.x = (int)properties.position.x.Value;
                    // Above and below, the label copies the spinner's full size and sits directly
                    // against it: y 100 with height 30 gives 70 on top or 130 below.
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

            // Alignment comes from the placement cases above and is not copied from the option.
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

        /// <summary>
        /// Always replaces megaPadding with the same value on every side and returns the parent;
        /// the caller checks that megaPadding is null first, so migrated or existing padding
        /// survives.
        /// </summary>
        private static object newWidgetPadding(dynamic parent, int value)
        {
            parent.megaPadding = new JObject();
            parent.megaPadding.Add(new JProperty("all", value));
            parent.megaPadding.Add(new JProperty("top", value));
            parent.megaPadding.Add(new JProperty("bottom", value));
            parent.megaPadding.Add(new JProperty("left", value));
            parent.megaPadding.Add(new JProperty("right", value));

            return parent;
        }
        /// <summary>
        /// Follows a dotted path like HasProperty but returns the token found, or null as soon as a
        /// segment is missing. Example: "title.enabled" returns obj["title"]["enabled"]. A null or
        /// empty path returns obj itself. Callers cast the result to bool?, so a missing flag reads
        /// as null rather than false.
        /// </summary>
        private static dynamic GetProperty(dynamic obj, string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                var parts = propertyName.Split(".").ToList();

                if ((obj[parts.First()] == null))
                {
                    return null;
                }
                else
                {
                    if (parts.Count > 1)
                    {
                        return GetProperty(obj[parts.First()], RemoveFirstItemAndConcatenate(parts));
                    }
                    else
                    {
                        return obj[parts.First()];
                    }

                }
            }

            return obj;

        }
    }
}
