/*
 * Defines the score card widget's settings as plain data classes with a default for nearly every
 * property. ScoreCard is the root. It gathers label, row, header, border, table and global
 * styling, plus a list of Series that each carry their own font, number format and ScoreCardAlert
 * colour ranges. The classes have no behaviour and no shared state. Because property initializers
 * run on every construction, each new instance builds its own nested objects and lists, so
 * changing one card's defaults never affects another card.
 */
using CyleRia.Models.Migration;

namespace CyleRia.Models.ScoreCardWidget {
    /// <summary>
    /// Root settings object for one score card widget, layered on Display. Properties without an
    /// initializer (textWrapping, fixedHeaders, activeSeriesIndex) start at false or 0.
    /// </summary>
    public class ScoreCard : Display {
        public bool textWrapping { get; set; }
        public bool fixedHeaders { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until assigned; code that reads it must allow for
        /// that.
        /// </summary>
        public List<object> tableData { get; set; }
        public int activeSeriesIndex { get; set; }
        /// <summary>
        /// The Color objects here and below use a constructor argument and also set color in the
        /// initializer. The initializer runs after the constructor, so "#333333" is the value color
        /// holds once the object is built.
        /// </summary>
        public ScoreCardLabel label { get; set; } = new() {
            text = "",
            font = new Font {
                color = [new Color("#000000") {
                    color = "#333333",
                }],
                size = 15,
                align = "center",
            },
        };
        /// <summary>
        /// Row colours default to a white fill. alternateRowColour is explicitly disabled here,
        /// although RowStylingBase on its own defaults enabled to true.
        /// </summary>
        public DefaultRowStyling defaultRowStyling { get; set; } = new DefaultRowStyling {
            fill = new Fill("#000000", true) {
                color = [new Color("#000000") {
                    color = "#ffffff",
                }]
            },
            alternateRowColour = new RowStylingBase {
                enabled = false
            }
        };
        /// <summary>
        /// Hover and selected styling share the RowStyling shape and differ only in fill colour:
        /// grey for hover and white for selected.
        /// </summary>
        public RowStyling hoverRowStyling { get; set; } = new RowStyling {
            fill = new Fill("#000000", true) {
                color = [new Color("#000000") {
                    color = "#C4C4C4",
                }],
            },
        };
        public RowStyling selectedRowStyling { get; set; } = new RowStyling {
            fill = new Fill("#000000", true) {
                color = [new Color("#000000") {
                    color = "#ffffff",
                }],
            },
        };
        /// <summary>
        /// Both enabled and source are left unset, so header overrides are off and source is null
        /// by default.
        /// </summary>
        public ColumnHeaders columnHeaders { get; set; } = new ColumnHeaders();
        public string selectedItem { get; set; } = "";
        public string selectionType { get; set; } = "none";
        public bool allowColumnSorting { get; set; } = true;
        public bool enableRowSelection { get; set; } = true;
        public bool autoColumnWidth { get; set; } = true;
        public HeaderRowStyle headerRowStyle { get; set; } = new HeaderRowStyle();
        public ScoreCardBorder border { get; set; } = new ScoreCardBorder();
        public GlobalStyling globalStyling { get; set; } = new GlobalStyling();
        public TableStyling tableStyling { get; set; } = new TableStyling();
        public bool includeHeaderRow { get; set; } = true;
        /// <summary>
        /// Starts empty, so a new card has no per-column settings until Series entries are added.
        /// </summary>
        public List<Series> series { get; set; } = new List<Series>();
        /// <summary>
        /// Starts with one default entry rather than an empty list, so code reading the first
        /// element finds one on a fresh card.
        /// </summary>
        public List<DataInsertionBase> dataInsertion { get; set; } = new List<DataInsertionBase> {
            new DataInsertionBase()
        };
        public IgnoreEndBlanks ignoreEndBlanks { get; set; } = new IgnoreEndBlanks();
    }

    /// <summary>
    /// Both flags default to false, so trailing blanks are kept in both rows and columns unless
    /// they are switched on.
    /// </summary>
    public class IgnoreEndBlanks {
        public bool inRows { get; set; }
        public bool inColumns { get; set; }
    }

    /// <summary>
    /// Colour alert settings for one series. The defaults are manual style, percentage type,
    /// enabled, and valuesFromData true.
    /// </summary>
    public class ScoreCardAlert {
        public string style { get; set; } = "manual";
        public string type { get; set; } = "percentage";
        public List<object> value { get; set; } = new();
        /// <summary>
        /// Three default bands split 0–100 into green, yellow and red. Adjacent bands share their
        /// bounds (33 and 66). For example, a value of 50 falls only in the middle band, while 33
        /// is the from of one band and the to of the previous one.
        /// </summary>
        public List<ScoreCardAlertRange> range { get; set; } = new List<ScoreCardAlertRange> {
            new ScoreCardAlertRange {
                from = 0,
                to = 33,
                label = "",
                font = new WidgetFont(),
                rangeColor = new WidgetFill {
                    color = new List<Color> {
                        new Color("#000000") {
                            color = "#42be95"
                        }
                    },
                    enabled = true
                }
            },
            new ScoreCardAlertRange {
                from = 33,
                to = 66,
                label = "",
                font = new WidgetFont(),
                rangeColor = new WidgetFill {
                    color = new List<Color> {
                        new Color("#000000") {
                            color = "#ffde48"
                        }
                    },
                    enabled = true
                }
            },
            new ScoreCardAlertRange {
                from = 66,
                to = 100,
                label = "",
                font = new WidgetFont(),
                rangeColor = new WidgetFill {
                    color = new List<Color> {
                        new Color("#000000") {
                            color = "#ff3131"
                        }
                    },
                    enabled = true
                }
            }
        };
        public bool enabled { get; set; } = true;
        public bool valuesFromData { get; set; } = true;
    }

    /// <summary>
    /// Adds a text label to the base range, and it has no initializer, so it is null unless set.
    /// The default ranges above set it to "".
    /// </summary>
    public class ScoreCardAlertRange : WidgetAlertRange {
        public string label { get; set; }
    }

    /// <summary>
    /// Settings for one table column. columnName is null and width is 0 until assigned.
    /// </summary>
    public class Series {
        public string columnName { get; set; }
        public int width { get; set; }
        /// <summary>
        /// This Color has no initializer, so only its constructor argument supplies the colour.
        /// </summary>
        public Font font { get; set; } = new() {
            color = [
                new Color("#333333")
            ],
        };
        public string numberFormat { get; set; } = "general";
        public ScoreCardAlert alert { get; set; } = new ScoreCardAlert();
    }

    /// <summary>
    /// Body text styling for the table: 13pt font, 10 padding, positioned at the top with a zero
    /// offset.
    /// </summary>
    public class TableStyling {
        public string position { get; set; } = "top";
        public Offset offset { get; set; } = new Offset();
        public Font font { get; set; } = new Font {
            color = [new Color("#000000") {
                color = "#333333",
            }],
            size = 13,
        };
        public bool enabled { get; set; } = true;
        public int padding { get; set; } = 10;
        public string capitalisation { get; set; } = "";
        public GridLines gridLines { get; set; } = new GridLines();
    }

    /// <summary>
    /// Vertical and horizontal lines each get their own GridLine instance, so editing one does not
    /// change the other.
    /// </summary>
    public class GridLines {
        public GridLine vertical { get; set; } = new GridLine();
        public GridLine horizontal { get; set; } = new GridLine();
    }

    public class GridLine {
        public bool enabled { get; set; } = true;
        public Border border { get; set; } = new Border {
            color = [new Color("#000000") {
                color = "#7D94B5",
            }]
        };
    }

    public class Offset {
        public int x { get; set; }
        public int y { get; set; }
    }

    public class GlobalStyling {
        public bool enabled { get; set; } = true;
        public Font font { get; set; } = new Font {
            color = [new Color("#000000") {
                color = "#333333",
            }]
        };
    }

    /// <summary>
    /// Title settings on top of TextLabel. All padding and offsets default to 0, placement defaults
    /// to top, and capitalisation defaults to sentence.
    /// </summary>
    public class ScoreCardLabel : TextLabel {
        public int xOffset { get; set; }
        public int yOffset { get; set; }
        public string placement { get; set; } = "top";
        public int paddingTop { get; set; }
        public int paddingLeft { get; set; }
        public int paddingRight { get; set; }
        public int paddingBottom { get; set; }
        public string capitalisation { get; set; } = "sentence";
    }

    /// <summary>
    /// The header row defaults to bold dark text on a light grey fill.
    /// </summary>
    public class HeaderRowStyle {
        public int xOffset { get; set; }
        public int yOffset { get; set; }
        public string placement { get; set; } = "top";
        public Font font { get; set; } = new Font {
            weight = "bold",
            color = [new Color("#000000") {
                color = "#333333",
            }],
        };
        public string capitalisation { get; set; } = "sentence";
        public int padding { get; set; } = 10;
        public int lineHeight { get; set; } = 1;
        public Fill fill { get; set; } = new Fill("#000000", true) {
            color = [new Color("#000000") {
                color = "#f7f7f7",
            }]
        };
        /// <summary>
        /// Sets thickness 2 on the inherited Border, overriding whatever default thickness Border
        /// itself gives.
        /// </summary>
        public ScoreCardBorder border { get; set; } = new ScoreCardBorder {
            thickness = 2,
            color = [new Color("#000000") {
                color = "#cccccc",
            }],
        };
    }

    /// <summary>
    /// Extends Border with dash and gap, both 0 by default, and an edges selector defaulting to
    /// "all".
    /// </summary>
    public class ScoreCardBorder : Border {
        public int dash { get; set; }
        public int gap { get; set; }
        public string edges { get; set; } = "all";
    }

    /// <summary>
    /// Adds a border and an alternate-row fill to the base fill. The alternate fill is enabled by
    /// default here, though ScoreCard turns it off.
    /// </summary>
    public class DefaultRowStyling : RowStylingBase {
        public ScoreCardBorder border { get; set; } = new ScoreCardBorder();
        public RowStylingBase alternateRowColour { get; set; } = new RowStylingBase();
    }

    /// <summary>
    /// Shared base for row styling: an enabled flag and a fill built with "#000000" and true.
    /// </summary>
    public class RowStylingBase {
        public bool enabled { get; set; } = true;
        public Fill fill { get; set; } = new Fill("#000000", true);
    }

    public class RowStyling : RowStylingBase {
        public Font font { get; set; } = new Font {
            color = [new Color("#000000") {
                color = "#333333",
            }],
            size = 13
        };
        public ScoreCardBorder border { get; set; } = new ScoreCardBorder();
    }

    public class ColumnHeaders {
        public bool enabled { get; set; }
        /// <summary>
        /// A list of string lists, one inner list per entry. It is null by default.
        /// </summary>
        public List<List<string>> source { get; set; }
    }
}
