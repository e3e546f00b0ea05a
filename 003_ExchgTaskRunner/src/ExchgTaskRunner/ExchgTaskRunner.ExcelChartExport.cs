/*
 * Writes a DataTable's report into a new Excel workbook using the Open XML SDK. The workbook has
 * one worksheet and a clustered column chart drawn below the data. The sheet gets a header row of
 * column captions, then one row per chart report holding a date-range label and its byte totals.
 * The chart is built in two passes over chartReports. The first pass adds one series per report,
 * with the captions as categories. The second pass walks those same series in the same order,
 * adding each series' values together with the matching sheet row; chartReports is reset and
 * LoadChartReports(dt) is called before either pass reads it.
 */
using Pelvera.Office.Application.Logging;

namespace ExchgTaskRunner
{
	public partial class ExchgTaskRunner : System.Windows.Forms.Form
    {
            /// <summary>
            /// Reads reportDetails for the sheet name and logSource for error logging. The result
            /// goes only to filename; nothing is returned, so a failure is visible only in the
            /// error log.
            /// </summary>
            private void CreateOpenXmlDocumentToExcelExport(System.Data.DataTable dt, string filename)
        {
            //Write the Excel File
            try
            {
                // The sheet name is also the prefix of every chart formula, where it is quoted as
                // 'Name'!$B$1. Spaces are taken out. Any other character is kept as it is.
                string sheetname = reportDetails.ReportHeader.ToString().Trim().Replace(" ", string.Empty);
                // Disposing the package at the end of this block closes it. The Save calls on each
                // part below write that part's XML into the package before then.
                using (DocumentFormat.OpenXml.Packaging.SpreadsheetDocument spreadSheet = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Create(filename, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                {
                    DocumentFormat.OpenXml.Packaging.WorkbookPart workbookPart = spreadSheet.AddWorkbookPart();
                    workbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();

                    // The Sheet entry below links to this part by the relationship id from
                    // GetIdOfPart, so the part has to exist before that id is requested.
                    DocumentFormat.OpenXml.Packaging.WorksheetPart worksheetPart = workbookPart.AddNewPart<DocumentFormat.OpenXml.Packaging.WorksheetPart>();
                    worksheetPart.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();
                    DocumentFormat.OpenXml.Spreadsheet.Sheets sheets = workbookPart.Workbook.AppendChild(new DocumentFormat.OpenXml.Spreadsheet.Sheets());

                    DocumentFormat.OpenXml.Spreadsheet.Sheet sheet = new DocumentFormat.OpenXml.Spreadsheet.Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = sheetname };
                    // SheetData is appended before the Drawing element so it comes first in the
                    // worksheet, which is the order the spreadsheet schema expects.
                    DocumentFormat.OpenXml.Spreadsheet.SheetData sheetData = worksheetPart.Worksheet.AppendChild(new DocumentFormat.OpenXml.Spreadsheet.SheetData());

                    //Chart
                    DocumentFormat.OpenXml.Packaging.DrawingsPart drawingsPart = worksheetPart.AddNewPart<DocumentFormat.OpenXml.Packaging.DrawingsPart>();
                    worksheetPart.Worksheet.Append(new DocumentFormat.OpenXml.Spreadsheet.Drawing() { Id = worksheetPart.GetIdOfPart(drawingsPart) });
                    // This save writes the worksheet with its Drawing link while sheetData is
                    // still empty. Rows appended later reach the file only through the second Save
                    // at the end.
                    worksheetPart.Worksheet.Save();

                    drawingsPart.WorksheetDrawing = new DocumentFormat.OpenXml.Drawing.Spreadsheet.WorksheetDrawing();
                    sheets.Append(sheet);
                    // Saves the workbook once the sheet entry naming this worksheet is in place.
                    workbookPart.Workbook.Save();

                    // The chart part hangs off the drawings part. The graphic frame further down
                    // points to it by the id GetIdOfPart returns for this pair.
                    DocumentFormat.OpenXml.Packaging.ChartPart cp1 = drawingsPart.AddNewPart<DocumentFormat.OpenXml.Packaging.ChartPart>();
                    cp1.ChartSpace = new DocumentFormat.OpenXml.Drawing.Charts.ChartSpace();
                    cp1.ChartSpace.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.EditingLanguage() { Val = "en-US" });

                    DocumentFormat.OpenXml.Drawing.Charts.Chart chart1 = cp1.ChartSpace.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.Chart());
                    // With the automatic title deleted and no Title element added, the chart shows
                    // no title.
                    chart1.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.AutoTitleDeleted() { Val = true });
                    DocumentFormat.OpenXml.Drawing.Charts.PlotArea plotArea1 = chart1.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.PlotArea());
                    plotArea1.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.Layout());

                    //Chart Bar Chart Data
                    DocumentFormat.OpenXml.Drawing.Charts.BarChart barChart1 = plotArea1.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.BarChart(
                        new DocumentFormat.OpenXml.Drawing.Charts.BarDirection() { Val = DocumentFormat.OpenXml.Drawing.Charts.BarDirectionValues.Column },
                        new DocumentFormat.OpenXml.Drawing.Charts.BarGrouping() { Val = DocumentFormat.OpenXml.Drawing.Charts.BarGroupingValues.Clustered },
                        new DocumentFormat.OpenXml.Drawing.Charts.VaryColors() { Val = false }
                        ));

                    DocumentFormat.OpenXml.Spreadsheet.Row row;
                    // excelRowNumber is the 1-based sheet row the next appended row will occupy.
                    // Rows are given no RowIndex here, so their position in sheetData decides
                    // their row, and the counter must advance once per appended row.
                    int excelRowNumber = 1;
                    row = new DocumentFormat.OpenXml.Spreadsheet.Row();
                    foreach (System.Data.DataColumn dc in dt.Columns)
                    {
                        row.AppendChild(CreateCell(dc.Caption, DocumentFormat.OpenXml.Spreadsheet.CellValues.String));
                    }
                    sheetData.AppendChild(row);
                    excelRowNumber++;

                    // colrange is the letter form of the last column, used as the right end of
                    // both the category range and each value range.
                    string colrange = ToColumnLetters(dt.Columns.Count);
                    // The list is replaced before LoadChartReports(dt) runs, so both passes below
                    // see only what that call leaves in it.
                    chartReports = new System.Collections.Generic.List<AnalyticsChartReport>();
                    LoadChartReports(dt);

                    // First pass: Index and Order are both i, so a series' id and drawing order
                    // follow its position in chartReports. The series name is the DateRange text
                    // itself rather than a reference to a cell.
                    for (int i = 0; i < chartReports.Count; i++)
                    {
                        // Each AppendChild returns the element it appended, so this chain builds
                        // series, category data, string reference and string cache in turn.
                        // stringCache ends up as the innermost element, and quotes in the sheet
                        // name are doubled inside the formula.
                        DocumentFormat.OpenXml.Drawing.Charts.StringCache stringCache = barChart1.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.BarChartSeries(new DocumentFormat.OpenXml.OpenXmlElement[]
                        {
                    new DocumentFormat.OpenXml.Drawing.Charts.Index(){Val = System.Convert.ToUInt32(i)},
                    new DocumentFormat.OpenXml.Drawing.Charts.Order(){Val = System.Convert.ToUInt32(i)},
                    new DocumentFormat.OpenXml.Drawing.Charts.SeriesText(new DocumentFormat.OpenXml.OpenXmlElement[] {new DocumentFormat.OpenXml.Drawing.Charts.NumericValue(){Text =chartReports[i].DateRange}})
                        })).AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.CategoryAxisData()).AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.StringReference(new DocumentFormat.OpenXml.Drawing.Charts.Formula
                        {
                            Text =
                            string.Format("'{0}'!$B$1:${1}$1",sheetname.Replace("'", "''"),colrange.ToUpper())
                        }))
                        .AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.StringCache());
                        // The point count leaves out the first column, which holds the label.
                        stringCache.Append(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Charts.PointCount() { Val = System.Convert.ToUInt32(dt.Columns.Count - 1) } });

                        // Category points take indexes from 0, matching the captions after the
                        // first column and the value points, which are also indexed from 0.
                        for (int j = 1; j < dt.Columns.Count; j++)
                        {
                            System.Data.DataColumn dc = dt.Columns[j];
                            // The cached category labels are the column captions taken as they
                            // are, so the chart shows them even before the formula range is
                            // recalculated.
                            stringCache.AppendChild
                                (new DocumentFormat.OpenXml.Drawing.Charts.NumericPoint() { Index = System.Convert.ToUInt32(j - 1) }).
                                Append(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Charts.NumericValue(string.Format("{0}", dc.Caption)) });
                        }
                    }

                    // The enumerator visits the series in document order, which is the order the
                    // first loop appended them. The i-th MoveNext therefore lands on the series
                    // built for chartReports[i].
                    var barChartSeries = barChart1.Elements<DocumentFormat.OpenXml.Drawing.Charts.BarChartSeries>().GetEnumerator();
                    for (int i = 0; i < chartReports.Count; i++)
                    {
                        // The row starts with the DateRange in column A, the same text used as
                        // this series' name, so the values run from column B.
                        row = new DocumentFormat.OpenXml.Spreadsheet.Row();
                        row.AppendChild(CreateCell(chartReports[i].DateRange, DocumentFormat.OpenXml.Spreadsheet.CellValues.String));
                        barChartSeries.MoveNext();
                        // Each series reads its values from its own sheet row, B to the last
                        // column. In the first pass of this loop excelRowNumber is 2, so with 4
                        // columns the formula is 'Sheet'!$B$2:$D$2.
                        DocumentFormat.OpenXml.Drawing.Charts.NumberingCache numberingCache = barChartSeries.Current.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.Values()).AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.NumberReference()
                        {
                            Formula = new DocumentFormat.OpenXml.Drawing.Charts.Formula() { Text = string.Format("'{0}'!$B${1}:${2}${1}", sheetname.Replace("'", "''"), excelRowNumber, colrange.ToUpper()) }
                        })
                        .AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.NumberingCache());
                        // The value cache declares the same point count as the category cache: the
                        // column count minus the label column.
                        numberingCache.Append(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Charts.PointCount() { Val = System.Convert.ToUInt32(dt.Columns.Count - 1) } });
                        // Each total becomes both a Number cell in the row and a cached point
                        // indexed from 0. The sheet row and the chart cache therefore hold the
                        // same numbers in the same order.
                        for (uint j = 0; j < chartReports[i].TotalValues.Length; j++)
                        {
                            // TotalValues holds bytes, so every value written to the cell and the
                            // cache lies between 0 and 255.
                            byte val = chartReports[i].TotalValues[j];
                            row.AppendChild(CreateCell(val.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number));
                            numberingCache.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.NumericPoint() { Index = j }).Append(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Charts.NumericValue(val.ToString()) });
                        }

                        // Appending the row and then advancing the counter keeps excelRowNumber
                        // equal to the row the next series formula must name. For example, the
                        // second report goes to row 3.
                        sheetData.AppendChild(row);
                        excelRowNumber++;
                    }

                    // The data labels show only the value of each bar. They are appended after
                    // every series so they follow the series elements, as the chart schema orders
                    // them.
                    barChart1.Append(new DocumentFormat.OpenXml.OpenXmlElement[]
                        { new DocumentFormat.OpenXml.Drawing.Charts.DataLabels(new DocumentFormat.OpenXml.OpenXmlElement[] {
                            new DocumentFormat.OpenXml.Drawing.Charts.ShowLegendKey(){Val=false},
                            new DocumentFormat.OpenXml.Drawing.Charts.ShowValue(){Val =true},
                            new DocumentFormat.OpenXml.Drawing.Charts.ShowCategoryName(){Val=false},
                            new DocumentFormat.OpenXml.Drawing.Charts.ShowSeriesName(){Val=false},
                            new DocumentFormat.OpenXml.Drawing.Charts.ShowPercent(){Val=false},
                            new DocumentFormat.OpenXml.Drawing.Charts.ShowBubbleSize(){Val=false}
                        }
                            )
                        });

                    // These two axis ids tie the bar chart to the category axis and value axis
                    // defined below. Each axis also names the other in CrossingAxis, so every use
                    // of a given number must stay the same.
                    barChart1.Append(new DocumentFormat.OpenXml.OpenXmlElement[] {
                        new DocumentFormat.OpenXml.Drawing.Charts.AxisId()
                        {Val = 48650112U}
                    });
                    barChart1.Append(new DocumentFormat.OpenXml.OpenXmlElement[] {
                        new DocumentFormat.OpenXml.Drawing.Charts.AxisId()
                        {Val = 48672768U}
                    });

                    //Chart XY Draw distances
                    plotArea1.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.CategoryAxis(
                        new DocumentFormat.OpenXml.Drawing.Charts.AxisId() { Val = 48650112U },
                        new DocumentFormat.OpenXml.Drawing.Charts.Scaling(new DocumentFormat.OpenXml.Drawing.Charts.Orientation() { Val = DocumentFormat.OpenXml.Drawing.Charts.OrientationValues.MinMax }),
                        new DocumentFormat.OpenXml.Drawing.Charts.Delete() { Val = false },
                        new DocumentFormat.OpenXml.Drawing.Charts.AxisPosition() { Val = DocumentFormat.OpenXml.Drawing.Charts.AxisPositionValues.Bottom },
                        new DocumentFormat.OpenXml.Drawing.Charts.TickLabelPosition() { Val = DocumentFormat.OpenXml.Drawing.Charts.TickLabelPositionValues.NextTo },
                        new DocumentFormat.OpenXml.Drawing.Charts.CrossingAxis() { Val = 48672768U },
                        new DocumentFormat.OpenXml.Drawing.Charts.Crosses() { Val = DocumentFormat.OpenXml.Drawing.Charts.CrossesValues.AutoZero },
                        new DocumentFormat.OpenXml.Drawing.Charts.AutoLabeled() { Val = true },
                        new DocumentFormat.OpenXml.Drawing.Charts.LabelAlignment() { Val = DocumentFormat.OpenXml.Drawing.Charts.LabelAlignmentValues.Center }
                        ));
                    // The value axis sits on the left with major gridlines. Its number format is
                    // linked to the source cells, so tick labels follow the cell format.
                    plotArea1.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.ValueAxis(
                        new DocumentFormat.OpenXml.Drawing.Charts.AxisId() { Val = 48672768U },
                        new DocumentFormat.OpenXml.Drawing.Charts.Scaling(new DocumentFormat.OpenXml.Drawing.Charts.Orientation() { Val = DocumentFormat.OpenXml.Drawing.Charts.OrientationValues.MinMax }),
                        new DocumentFormat.OpenXml.Drawing.Charts.Delete() { Val = false },
                        new DocumentFormat.OpenXml.Drawing.Charts.AxisPosition() { Val = DocumentFormat.OpenXml.Drawing.Charts.AxisPositionValues.Left },
                        new DocumentFormat.OpenXml.Drawing.Charts.MajorGridlines(),
                        new DocumentFormat.OpenXml.Drawing.Charts.NumberingFormat() { FormatCode = "General", SourceLinked = true },
                        new DocumentFormat.OpenXml.Drawing.Charts.TickLabelPosition() { Val = DocumentFormat.OpenXml.Drawing.Charts.TickLabelPositionValues.NextTo },
                        new DocumentFormat.OpenXml.Drawing.Charts.CrossingAxis() { Val = 48650112U },
                        new DocumentFormat.OpenXml.Drawing.Charts.Crosses() { Val = DocumentFormat.OpenXml.Drawing.Charts.CrossesValues.AutoZero },
                        new DocumentFormat.OpenXml.Drawing.Charts.CrossBetween() { Val = DocumentFormat.OpenXml.Drawing.Charts.CrossBetweenValues.Between }
                        ));

                    //Chart Draw For Plot Area
                    chart1.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.PlotVisibleOnly() { Val = true });
                    // Gap leaves a break where a referenced cell is empty instead of plotting it
                    // as zero.
                    chart1.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.DisplayBlanksAs()
                    { Val = DocumentFormat.OpenXml.Drawing.Charts.DisplayBlanksAsValues.Gap });
                    chart1.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.ShowDataLabelsOverMaximum()
                    { Val = false });
                    // Writes the finished chart XML into its part before the drawing that displays
                    // it is built.
                    cp1.ChartSpace.Save();

                    //Chart space
                    DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor tc1 = drawingsPart.WorksheetDrawing.AppendChild(new DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor());
                    // Anchor markers are zero-based. With three reports, rows 1 to 4 are used and
                    // excelRowNumber ends at 5, so RowId 7 places the chart's top at sheet row 8,
                    // leaving rows 5 to 7 empty.
                    tc1.Append(new DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker(new DocumentFormat.OpenXml.OpenXmlElement[] {
                            new DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnId("0"),
                            new DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnOffset("0"),
                            new DocumentFormat.OpenXml.Drawing.Spreadsheet.RowId((excelRowNumber+2).ToString()),
                            new DocumentFormat.OpenXml.Drawing.Spreadsheet.RowOffset("0") }));
                    // ColumnId is zero-based, so dt.Columns.Count reaches one column past the last
                    // data column. RowId excelRowNumber+30 makes the chart 28 rows tall.
                    tc1.Append(new DocumentFormat.OpenXml.Drawing.Spreadsheet.ToMarker(new DocumentFormat.OpenXml.OpenXmlElement[] {
                            new DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnId(dt.Columns.Count.ToString()),
                            new DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnOffset("0"),
                            new DocumentFormat.OpenXml.Drawing.Spreadsheet.RowId((excelRowNumber+30).ToString()),
                            new DocumentFormat.OpenXml.Drawing.Spreadsheet.RowOffset("0") }));
                    DocumentFormat.OpenXml.Drawing.Spreadsheet.GraphicFrame gf1 = tc1.AppendChild(new DocumentFormat.OpenXml.Drawing.Spreadsheet.GraphicFrame()
                    { Macro = string.Empty });
                    // The frame's non-visual properties give it drawing id 2 and the name shown in
                    // the spreadsheet's selection pane.
                    gf1.Append(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualGraphicFrameProperties(new DocumentFormat.OpenXml.OpenXmlElement[] {new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties() { Id =System.Convert.ToUInt32(2), Name = "Sample Chart" },
                        new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualGraphicFrameDrawingProperties() }) });
                    // The offset and extents are zero because the two anchor markers decide the
                    // frame's position and size.
                    gf1.Append(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Spreadsheet.Transform(new DocumentFormat.OpenXml.Drawing.Offset() { X = 0, Y = 0 }, new DocumentFormat.OpenXml.Drawing.Extents() { Cx = 0, Cy = 0 }) });
                    // The chart reference carries the drawings-to-chart relationship id. The Uri
                    // marks the graphic data as a DrawingML chart so the frame is read as one.
                    gf1.Append(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Graphic(new DocumentFormat.OpenXml.Drawing.GraphicData(new DocumentFormat.OpenXml.Drawing.Charts.ChartReference() { Id = drawingsPart.GetIdOfPart(cp1) }) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/chart" }) });

                    // ClientData is the required last child of a two-cell anchor, so it is
                    // appended after the graphic frame.
                    tc1.Append(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Spreadsheet.ClientData() });

                    drawingsPart.WorksheetDrawing.Save();
                    // This second save writes sheetData with the header and report rows added
                    // after the first save.
                    worksheetPart.Worksheet.Save();
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is logged and the exception is not rethrown, so the caller
                // carries on as if the export had run.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "CreateOpenXmlDocumenttoExcelExport", ex.Message);
            }
        }
    }
}
