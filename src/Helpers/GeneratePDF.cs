/*
 * Builds a calibration report as a PDF flow document with the Xfinium library and hands the bytes
 * to a platform save service. Constructing the page starts Init, which loads the logo, attaches a
 * header and footer, then appends headed sections in a fixed order: project information,
 * ventilation type, box, an optional quality table and fan power, then after a page break the
 * supply and exhaust airflows, installer details and a disclaimer. Each section comes from a
 * static Build method that reads the NornetixService singleton directly and returns a table. The
 * static ZoneList property carries zones into BuildZoneList, so Init must assign it before each
 * call. The static currentPage carries the page number into the footer through the PageCompleted
 * handler. After saving to memory, Init asks for storage permission and names the file from
 * project fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZalleDex.Extensions;
using ZalleDex.Interfaces;
using ZalleDex.Models;
using static ZalleDex.Models.Reports;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;
using Forms9Patch;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.FormattedContent;


namespace ZalleDex.Helpers
{
    /// <summary>
    /// Derives from ContentPage, which supplies the DisplayAlert used when storage permission is
    /// refused; no visible content is set on the page in this class.
    /// </summary>
    public class GeneratePDF : ContentPage
    {
        /// <summary>
        /// Shared light-gray brush for every label cell, column title and heading cell in all the
        /// tables. It is static, so each Build method reuses this one instance.
        /// </summary>
        static PdfBrush subtitleBackground = new PdfBrush(PdfRgbColor.LightGray);
        /// <summary>
        /// Zones that the next BuildZoneList call renders. Init overwrites it before the supply
        /// table and again before the exhaust table. Because it is static, it keeps the last list
        /// after Init ends. A null value makes BuildZoneList emit only its header row.
        /// </summary>
        public static List<ZoneCalibration> ZoneList { get; set; }
        /// <summary>
        /// Page number shown in the footer. Init resets it to 1 before layout, and
        /// Document_PageCompleted increments it after each page. It is static, so every instance of
        /// this page shares it.
        /// </summary>
        static int currentPage = 1;

        public GeneratePDF()
        {
            // Init is async void, so the constructor returns at the first await inside it, before
            // the PDF is built and saved. Nothing here can observe when it finishes or what it
            // throws.
            Init();
        }

        public async void Init()
        {
            // Receives the finished PDF at the Save call below and is then passed as-is to the
            // save service.
            var pdfMemoryStream = new MemoryStream();
            var format = new PdfBrush();
            var sub = new PdfBrush(PdfRgbColor.Black);
            var documentDefaults = new PdfFlowDocumentDefaults();
            // Leaves a 55-unit bottom margin on each page of the flow document.
            documentDefaults.PageDefaults.Margins.Bottom = 55;

            var pdfDocument = new PdfFlowDocument(documentDefaults);

            PdfStringAppearanceOptions appearance = new PdfStringAppearanceOptions();
            PdfStringLayoutOptions layout = new PdfStringLayoutOptions();
            appearance.Brush = sub;

            layout.VerticalAlign = PdfStringVerticalAlign.Middle;

            // Reset before layout so a second report starts counting at 1 again; BuildFooter reads
            // this value for the first page's label.
            currentPage = 1;
            // Loads the embedded logo resource as a stream. GetStreamFromImageSourceAsync shows a
            // loading dialog while it waits, and returns null when the source has no stream
            // delegate.
            Stream stream = await GetStreamFromImageSourceAsync((StreamImageSource)Forms9Patch.ImageSource.FromMultiResource("ZalleDex.Resources.logo_nornetix"));
            // The header and footer are attached only when the logo was read. With a null stream
            // the report has neither, and the page-number handler below is not hooked either.
            if (stream != null)
            {
                // The logo bytes are decoded as a JPEG image and placed in the right cell of the
                // header table.
                var header = BuildHeader(new PdfJpegImage(stream));
                var headerTest = new PdfFlowDocumentHeader { TopMargin = 28 };
                headerTest.Content.Add(header);
                pdfDocument.HeadersFooters.MainHeader = headerTest;
                // The footer table must stay the first content item of MainFooter, with a string
                // cell at row 0, column 1. Document_PageCompleted reaches that cell by those exact
                // indexes.
                var footer = BuildFooter();
                var footerTest = new PdfFlowDocumentFooter { BottomMargin = 10 };
                footerTest.Content.Add(footer);
                pdfDocument.HeadersFooters.MainFooter = footerTest;                        
            }

            // Page counting is hooked only when a footer exists, because the handler casts
            // MainFooter's content without checking it.
            if (pdfDocument.HeadersFooters.MainFooter != null)
                pdfDocument.PageCompleted += Document_PageCompleted;

            // Each section heading is a bold 16-point paragraph with 20 units of space before it
            // and 5 after. It is wrapped in formatted content and added as flow text ahead of its
            // table. The same pattern repeats for every section below.
            var subtitle = new PdfFormattedParagraph() { SpacingBefore = 20, SpacingAfter = 5 };
            subtitle.Blocks.Add(new PdfFormattedTextBlock(AppResources.PDFReportProjectInfo, new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16)));
            var subtitleContent = new PdfFormattedContent();
            subtitleContent.Paragraphs.Add(subtitle);
            pdfDocument.AddContent(new PdfFlowTextContent(subtitleContent));
            // Table of project owner, EPB file number, measurement date, project, building type
            // and address rows.
            var listProjectInformation = BuildListProjectInformation();
            pdfDocument.AddContent(listProjectInformation);

            var subtitle2 = new PdfFormattedParagraph() { SpacingBefore = 20, SpacingAfter = 5 };
            subtitle2.Blocks.Add(new PdfFormattedTextBlock(AppResources.PDFReportTypeVentilationSystem, new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16)));
            var subtitleContent2 = new PdfFormattedContent();
            subtitleContent2.Paragraphs.Add(subtitle2);
            pdfDocument.AddContent(new PdfFlowTextContent(subtitleContent2));
            // Ventilation system rows; their count and content depend on the country setting.
            var listTypeVentilation = BuildListTypeVentilation();
            pdfDocument.AddContent(listTypeVentilation);

            var subtitle3 = new PdfFormattedParagraph() { SpacingBefore = 20, SpacingAfter = 5 };
            subtitle3.Blocks.Add(new PdfFormattedTextBlock(AppResources.PDFReportNornetixBox, new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16)));
            var subtitleContent3 = new PdfFormattedContent();
            subtitleContent3.Paragraphs.Add(subtitle3);
            pdfDocument.AddContent(new PdfFlowTextContent(subtitleContent3));
            // One-row table naming the box from node 1 and its fan description.
            var tableNornetixBox = BuildTableNornetixBox();
            pdfDocument.AddContent(tableNornetixBox);

            // The quality-of-execution section appears only when the box country setting is
            // TheNetherlands. BuildTableQuality is not called for any other country.
            if (NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
            {
                var subtitle4 = new PdfFormattedParagraph() { SpacingBefore = 20, SpacingAfter = 5 };
                subtitle4.Blocks.Add(new PdfFormattedTextBlock(AppResources.PDFReportQualityExecution, new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16)));
                var subtitleContent4 = new PdfFormattedContent();
                subtitleContent4.Paragraphs.Add(subtitle4);
                pdfDocument.AddContent(new PdfFlowTextContent(subtitleContent4));
                var tableQuality = BuildTableQuality();
                pdfDocument.AddContent(tableQuality);
            }

            var subtitle5 = new PdfFormattedParagraph() { SpacingBefore = 20, SpacingAfter = 5 };
            subtitle5.Blocks.Add(new PdfFormattedTextBlock(AppResources.PDFReportProductIDFanPower, new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16)));
            var subtitleContent5 = new PdfFormattedContent();
            subtitleContent5.Paragraphs.Add(subtitle5);
            pdfDocument.AddContent(new PdfFlowTextContent(subtitleContent5));
            // Fan power table, using either a calculated-and-measured layout or a measured-only
            // layout.
            var tableProductID = BuildTableProductID();
            pdfDocument.AddContent(tableProductID);

            // Forces the airflow tables to begin on a fresh page.
            pdfDocument.StartNewPage();

            // Zone List
            List<ZoneCalibration> CalibratedList = new List<ZoneCalibration>();
            // The supply airflow section exists only in energy mode. Other modes show the exhaust
            // table alone.
            if (NornetixService.Instance.IsEnergy)
            {
                var subtitle8 = new PdfFormattedParagraph() { SpacingBefore = 20, SpacingAfter = 5 };
                subtitle8.Blocks.Add(new PdfFormattedTextBlock(AppResources.PDFReportSupplyAirflows, new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16)));
                var subtitleContent8 = new PdfFormattedContent();
                subtitleContent8.Paragraphs.Add(subtitle8);
                pdfDocument.AddContent(new PdfFlowTextContent(subtitleContent8));

                // Two-zone energy boxes take the zone energy list; other energy boxes take the
                // master energy list. Both results feed the supply and exhaust splits below.
                if (NornetixService.Instance.IsEnergyTwoZone)
                {
                    CalibratedList = NornetixService.Instance.WizardBuildZoneEnergyList().ToList();
                }
                else
                {
                    CalibratedList = NornetixService.Instance.WizardBuildMasterEnergyList().ToList();
                }

                // The supply table gets every zone except ZoneID 1. ZoneList must be assigned
                // before BuildZoneList runs, because the builder reads the static property rather
                // than a parameter.
                ZoneList = CalibratedList.Where(x => x.ZoneID != 1).ToList();
                var zoneList = BuildZoneList();
                pdfDocument.AddContent(zoneList);
            }

            var subtitle9 = new PdfFormattedParagraph() { SpacingBefore = 20, SpacingAfter = 5 };
            subtitle9.Blocks.Add(new PdfFormattedTextBlock(AppResources.PDFReportExhaustAirflows, new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16)));
            var subtitleContent9 = new PdfFormattedContent();
            subtitleContent9.Paragraphs.Add(subtitle9);
            pdfDocument.AddContent(new PdfFlowTextContent(subtitleContent9));
            // Chooses the exhaust zones. In energy mode these are only the ZoneID 1 entries of the
            // list built above. Otherwise eco boxes use the zones or master eco list depending on
            // IsEcoTwoZone, boxes with valves use the zones list, and the rest use the master
            // list.
            if (NornetixService.Instance.IsEnergy)
            {
                ZoneList = CalibratedList.Where(x => x.ZoneID == 1).ToList();
            }
            else
            {
                // In non-energy modes CalibratedList is still the empty list it started as, so the
                // exhaust zones come straight from the service.
                if (NornetixService.Instance.IsEco)
                {
                    if (NornetixService.Instance.IsEcoTwoZone) ZoneList = NornetixService.Instance.WizardBuildZonesEcoList().ToList();
                    else ZoneList = NornetixService.Instance.WizardBuildMasterEcoList().ToList();

                }
                else if (NornetixService.Instance.HasValves)
                {
                    ZoneList = NornetixService.Instance.WizardBuildZonesList().ToList();
                }
                else
                {
                    ZoneList = NornetixService.Instance.WizardBuildMasterList().ToList();
                }
            }
            // Renders whatever ZoneList holds now, which is the exhaust list in every mode.
            var zoneListEnergy = BuildZoneList();

            pdfDocument.AddContent(zoneListEnergy);

            // INSTALLER INFOMRATION
            var subtitle10 = new PdfFormattedParagraph() { SpacingBefore = 20, SpacingAfter = 5 };
            subtitle10.Blocks.Add(new PdfFormattedTextBlock(AppResources.PDFReport_InstallerInfoTitle, new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16)));
            var subtitleContent10 = new PdfFormattedContent();
            subtitleContent10.Paragraphs.Add(subtitle10);
            pdfDocument.AddContent(new PdfFlowTextContent(subtitleContent10));
            // Installer table, built from NornetixJSONList rather than NornetixJSON.
            var listInstaller = BuildInstallerInfo();
            pdfDocument.AddContent(listInstaller);
            var subtitle11 = new PdfFormattedParagraph() { SpacingBefore = 20, SpacingAfter = 5 };
            // A heading paragraph with no text, added only for its 20 and 5 units of spacing,
            // which set the disclaimer apart from the installer table.
            subtitle11.Blocks.Add(new PdfFormattedTextBlock("", new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16)));
            var subtitleContent11 = new PdfFormattedContent();
            subtitleContent11.Paragraphs.Add(subtitle11);
            pdfDocument.AddContent(new PdfFlowTextContent(subtitleContent11));

            var disclaimer = BuildDisclaimerTable();
            pdfDocument.AddContent(disclaimer);

            // Serialises the whole document into the memory stream before any permission prompt.
            // The layout work is therefore done even when saving is then refused.
            pdfDocument.Save(pdfMemoryStream);
            // Any exception from the permission calls, the name building or the save service ends
            // Init here without showing an alert.
            try
            {
                // Checks storage permission first and prompts only when it is not already granted.
                // The status read back from the request result decides whether the file is saved.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    status = results[Permission.Storage];
                }
                if (status == PermissionStatus.Granted)
                {
                    // The file name starts with the localized report name, then appends " - " and
                    // one part for each of three fields. The calibration date is added as yyMMdd
                    // when it is not DateTime.MinValue. The EPB file number and the project name
                    // are each added when they differ from an empty string. With all three set,
                    // the name has the form name - yyMMdd - number - project, followed by .pdf.
                    var filename = AppResources.PDFReportFilename;
                    if (NornetixService.Instance.NornetixJSON.ProjectInformation != null)
                    {
                        if (NornetixService.Instance.NornetixJSON.ProjectInformation?.CalibrationDate != DateTime.MinValue) filename = $"{filename} - {NornetixService.Instance.NornetixJSON.ProjectInformation.CalibrationDate:yyMMdd}";
                    }
                    if (NornetixService.Instance.NornetixJSON.ProjectInformation != null)
                    {
                        if (NornetixService.Instance.NornetixJSON.ProjectInformation?.EPBFileNumber != "") filename = $"{filename} - {NornetixService.Instance.NornetixJSON.ProjectInformation.EPBFileNumber}";
                    }
                    if (NornetixService.Instance.NornetixJSON.ProjectInformation != null)
                    {
                        if (NornetixService.Instance.NornetixJSON.ProjectInformation?.Project != "") filename = $"{filename} - {NornetixService.Instance.NornetixJSON.ProjectInformation.Project}";
                    }

                    // The platform implementation of ISaveAndLoad receives the file name, the PDF
                    // MIME type and the memory stream holding the saved document.
                    await DependencyService.Get<ISaveAndLoad>().Save($"{filename}.pdf", "application/pdf", pdfMemoryStream);
                }
                else
                {
                    // Storage was refused, so the user is told the report cannot be generated and
                    // nothing is saved.
                    await DisplayAlert(AppResources.GeneratePDFPermissionsDenied, AppResources.GeneratePDFCantGenerate, AppResources.GeneratePDFOk);
                }
            }
            catch (Exception)
            {
                //Something went wrong
            }
        }

        /// <summary>
        /// Runs after each page is laid out: it increments currentPage and writes the new number
        /// into the right footer cell, so the next page carries the next number. For example, Init
        /// sets 1 and the footer is created reading the page format filled with 1. When page 1
        /// completes, the count becomes 2 and the cell text is replaced with the format filled with
        /// 2. It relies on BuildFooter's layout: the first content item is a two-column table whose
        /// row 0, cell 1 is a string cell.
        /// </summary>
        private void Document_PageCompleted(object sender, PdfFlowPageEventArgs e)
        {
            currentPage++;
            ((((PdfFlowDocument)sender).HeadersFooters.MainFooter.Content[0] as PdfFlowTableContent).Rows[0].Cells[1] as PdfFlowTableStringCell).Content = string.Format(AppResources.PDFReportFooterPage, currentPage);
        }

        /// <summary>
        /// Builds the single-row, two-column header at least 55 high: the report title in 24-point
        /// Helvetica on the left and the logo on the right. Both cells get a 1-unit black bottom
        /// border, so the whole header row is underlined.
        /// </summary>
        private static PdfFlowContent BuildHeader(PdfImage logoImage)
        {
            PdfFlowTableContent header = new PdfFlowTableContent(2);
            header.Rows.AddRowWithCells(AppResources.PDFReportSystemCalibrationReport, logoImage).MinHeight = 55;
            var font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 24);
            // AddRowWithCells created a string cell for the title and an image cell for the logo,
            // and the casts here and below depend on that.
            var headerLeftCell = header.Rows[0].Cells[0] as PdfFlowTableStringCell; // get header cell 0,0
            headerLeftCell.Font = font; // set font on header
            headerLeftCell.VerticalAlign = PdfGraphicAlign.Center;
            headerLeftCell.Borders = new PdfFlowContentBorders();
            headerLeftCell.Borders.Bottom = new PdfPen(PdfRgbColor.Black, 1);
            headerLeftCell.Borders.Bottom.DashOffset = 1;


            var headerRightCell = header.Rows[0].Cells[1] as PdfFlowTableImageCell;
            headerRightCell.HorizontalAlign = PdfGraphicAlign.Right;
            headerRightCell.VerticalAlign = PdfGraphicAlign.Center;
            // The logo is drawn 135 units wide and right aligned, vertically centered against the
            // title.
            headerRightCell.ImageWidth = 135;
            headerRightCell.Borders = new PdfFlowContentBorders();
            headerRightCell.Borders.Bottom = new PdfPen(PdfRgbColor.Black, 1);
            headerRightCell.Borders.Bottom.DashOffset = 1;
            return header;
        }

        /// <summary>
        /// Builds the single-row, two-column footer at least 55 high: the date on the left and the
        /// page label on the right, both in 10-point Helvetica with a 1-unit black top border. The
        /// page label is filled from currentPage at build time, which Init has just reset to 1;
        /// later pages get their number from Document_PageCompleted.
        /// </summary>
        private static PdfFlowContent BuildFooter()
        {
            PdfFlowTableContent footer = new PdfFlowTableContent(2);
            // DateTime.Now is read once, when the footer is built, so every page shows the same
            // generation date as dd/MM/yyyy.
            footer.Rows.AddRowWithCells(DateTime.Now.ToString("dd/MM/yyyy"), string.Format(AppResources.PDFReportFooterPage, currentPage)).MinHeight = 55;
            var font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            var footerLeftCell = footer.Rows[0].Cells[0] as PdfFlowTableStringCell; // get footer cell 0,0
            footerLeftCell.Font = font; // set font on footer
            footerLeftCell.VerticalAlign = PdfGraphicAlign.Center;
            footerLeftCell.Borders = new PdfFlowContentBorders();
            footerLeftCell.Borders.Top = new PdfPen(PdfRgbColor.Black, 1);
            footerLeftCell.Borders.Top.DashOffset = 1;


            var footerRightCell = footer.Rows[0].Cells[1] as PdfFlowTableStringCell;
            footerRightCell.Font = font; // set font on footer
            footerRightCell.HorizontalAlign = PdfGraphicAlign.Right;
            footerRightCell.VerticalAlign = PdfGraphicAlign.Center;
            footerRightCell.Borders = new PdfFlowContentBorders();
            footerRightCell.Borders.Top = new PdfPen(PdfRgbColor.Black, 1);
            footerRightCell.Borders.Top.DashOffset = 1;
            return footer;
        }

        /// <summary>
        /// Builds the project information table with four columns alternating label and value,
        /// widths 20/30/20/30. Label cells get the gray background, a bold font and a left inner
        /// margin of 5. Values are read from ProjectInformation through null-conditional access, so
        /// a missing ProjectInformation passes null for each value instead of throwing. The date
        /// cell checks for a missing ProjectInformation explicitly.
        /// </summary>
        private static PdfFlowContent BuildListProjectInformation()
        {
            PdfFont small = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            PdfFont smallBold = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10);

            // Sets a white, zero-width pen on each side. It is used to make a spacer row look
            // borderless inside the black-outlined table.
            PdfFlowContentBorders noBorders = new PdfFlowContentBorders();
            noBorders.Bottom = new PdfPen(PdfRgbColor.White, 0);
            noBorders.Top = new PdfPen(PdfRgbColor.White, 0);
            noBorders.Left = new PdfPen(PdfRgbColor.White, 0);
            noBorders.Right = new PdfPen(PdfRgbColor.White, 0);

            // The table has a 0.5 black outline, sits 30 units in from the left, and gives every
            // row at least 16 units of height.
            PdfFlowTableContent content = new PdfFlowTableContent(4);
            content.Border = new PdfPen(PdfRgbColor.Black, 0.5);
            content.OuterMargins.Left = 30;
            content.MinRowHeight = 16;
            (content.DefaultCell as PdfFlowTableStringCell).Font = small;

            content.Columns[0].Width = 20;
            content.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[0].HorizontalAlign = PdfGraphicAlign.Left;
            content.Columns[1].Width = 30;
            content.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[1].HorizontalAlign = PdfGraphicAlign.Left;
            content.Columns[2].Width = 20;
            content.Columns[2].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[2].HorizontalAlign = PdfGraphicAlign.Left;
            content.Columns[3].Width = 30;
            content.Columns[3].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[3].HorizontalAlign = PdfGraphicAlign.Left;

            // Only two values are given, filling cells 0 and 1. ColSpan 3 on the value cell
            // stretches it across the remaining three columns.
            var row = content.Rows.AddRowWithCells(AppResources.PDFReportProjectInfo_ProjectOwner, NornetixService.Instance.NornetixJSON.ProjectInformation?.ProjectOwner);
            row.Cells[0].InnerMargins.Left = 5;
            row.Cells[0].Background = subtitleBackground;
            (row.Cells[0] as PdfFlowTableStringCell).Font = smallBold;
            row.Cells[1].InnerMargins.Left = 5;
            row.Cells[1].ColSpan = 3;

            // The date cell shows CalibrationDate as dd/MM/yyyy. It holds an empty string when
            // ProjectInformation is null or the date equals DateTime.MinValue.
            row = content.Rows.AddRowWithCells(AppResources.PDFReportProjectInfo_EPBDossier, NornetixService.Instance.NornetixJSON.ProjectInformation?.EPBFileNumber, AppResources.PDFReportDateMeasurement, NornetixService.Instance.NornetixJSON.ProjectInformation != null && NornetixService.Instance.NornetixJSON.ProjectInformation.CalibrationDate != DateTime.MinValue ? NornetixService.Instance.NornetixJSON.ProjectInformation.CalibrationDate.ToString("dd/MM/yyyy") : "");
            row.Cells[0].InnerMargins.Left = 5;
            row.Cells[0].Background = subtitleBackground;
            (row.Cells[0] as PdfFlowTableStringCell).Font = smallBold;
            row.Cells[1].InnerMargins.Left = 5;
            row.Cells[2].InnerMargins.Left = 5;
            row.Cells[2].Background = subtitleBackground;
            (row.Cells[2] as PdfFlowTableStringCell).Font = smallBold;
            row.Cells[3].InnerMargins.Left = 5;

            // Empty spacer row spanning all four columns. Its own borders are hidden, and only its
            // top gets a 0.5 black line, which separates the owner block from the project block.
            var newRow = content.Rows.AddRowWithCells("");
            newRow.Cells[0].Borders = noBorders;
            newRow.Cells[0].ColSpan = 4;
            newRow.Cells[0].Borders.Top = new PdfPen(PdfRgbColor.Black, 0.5);


            row = content.Rows.AddRowWithCells(AppResources.PDFReportProjectInfo_Project, NornetixService.Instance.NornetixJSON.ProjectInformation?.Project, AppResources.PDFReportProjectInfo_BuildingType, NornetixService.Instance.NornetixJSON.ProjectInformation?.BuildingType);
            row.Cells[0].InnerMargins.Left = 5;
            row.Cells[0].Background = subtitleBackground;
            (row.Cells[0] as PdfFlowTableStringCell).Font = smallBold;
            row.Cells[1].InnerMargins.Left = 5;
            row.Cells[2].InnerMargins.Left = 5;
            row.Cells[2].Background = subtitleBackground;
            (row.Cells[2] as PdfFlowTableStringCell).Font = smallBold;
            row.Cells[3].InnerMargins.Left = 5;

            // The address spans the three value columns and may wrap onto several lines.
            row = content.Rows.AddRowWithCells(AppResources.PDFReportProjectInfo_Address, NornetixService.Instance.NornetixJSON.ProjectInformation?.ProjectOwnerAddress);
            row.Cells[0].InnerMargins.Left = 5;
            row.Cells[0].Background = subtitleBackground;
            (row.Cells[0] as PdfFlowTableStringCell).Font = smallBold;
            row.Cells[1].InnerMargins.Left = 5;
            row.Cells[1].ColSpan = 3;
            (row.Cells[1] as PdfFlowTableStringCell).Multiline = true;

            // Postal code and city share one row. Both the value and the city label may wrap.
            row = content.Rows.AddRowWithCells(AppResources.PDFReportProjectInfo_Postalcode, NornetixService.Instance.NornetixJSON.ProjectInformation?.ProjectOwnerPostalcode, AppResources.PDFReportProjectInfo_City, NornetixService.Instance.NornetixJSON.ProjectInformation?.ProjectOwnerCity);
            row.Cells[0].InnerMargins.Left = 5;
            row.Cells[0].Background = subtitleBackground;
            (row.Cells[0] as PdfFlowTableStringCell).Font = smallBold;
            row.Cells[1].InnerMargins.Left = 5;
            (row.Cells[1] as PdfFlowTableStringCell).Multiline = true;
            row.Cells[2].InnerMargins.Left = 5;
            row.Cells[2].Background = subtitleBackground;
            (row.Cells[2] as PdfFlowTableStringCell).Font = smallBold;
            (row.Cells[2] as PdfFlowTableStringCell).Multiline = true;
            row.Cells[3].InnerMargins.Left = 5;
            return content;
        }

        /// <summary>
        /// Builds the ventilation type table with three columns (50/25/25), all centered. For
        /// TheNetherlands it lists three rows, each with a name, a description carrying a
        /// subscript, and a value. For other countries it lists one row with only the name. Cells
        /// are formatted text rather than plain strings because the description needs a subscript
        /// block.
        /// </summary>
        private static PdfFlowContent BuildListTypeVentilation()
        {
            PdfFont normal = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            PdfFont bold = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10);

            PdfFont boldLarge = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 14);

            var columnCount = 3;

            var content = new PdfFlowTableContent(columnCount)
            {
                Border = new PdfPen(PdfRgbColor.Black, 0.5),
                OuterMargins = { Left = 30 },
                MinRowHeight = 16
            };
            (content.DefaultCell as PdfFlowTableStringCell).Font = normal;

            content.Columns[0].Width = 50;
            content.Columns[1].Width = 25;
            content.Columns[2].Width = 25;

            for (var i = 0; i < columnCount; i++)
            {
                content.Columns[i].VerticalAlign = PdfGraphicAlign.Center;
                content.Columns[i].HorizontalAlign = PdfGraphicAlign.Center;
            }

            // Replaced in both branches below; the country setting alone decides which list is
            // rendered.
            List<TypeVentilation> typeVentilationList = new List<TypeVentilation>();
            if (NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
            {
                typeVentilationList = new List<TypeVentilation>()
                {
                    new TypeVentilation()
                    {
                        // The name falls back to BoxDescription with tags removed when
                        // VentilationSystemType is an empty string. The lazy pattern <.*?> drops
                        // each tag separately, so "<b>A</b> B" becomes "A B". The value shows
                        // VentilationSystemFreducHeat unless that field is the string "0.0", in
                        // which case the cell is left empty.
                        Name = NornetixService.Instance.NornetixJSON.ProjectInformation?.VentilationSystemType != "" ? NornetixService.Instance.NornetixJSON.ProjectInformation?.VentilationSystemType : Regex.Replace(NornetixService.Instance.NornetixJSON.BoxDescription, "<.*?>", string.Empty),
                        Description = AppResources.PDFReportTypeVentilationSystem_Description1,
                        DescriptionSubscript = AppResources.PDFReportTypeVentilationSystem_Description1Subscript,
                        Value = NornetixService.Instance.NornetixJSON.ProjectInformation?.VentilationSystemFreducHeat != "0.0" ? NornetixService.Instance.NornetixJSON.ProjectInformation?.VentilationSystemFreducHeat : ""
                    },
                    new TypeVentilation()
                    {
                        Name = AppResources.PDFReportTypeVentilationSystem_NightBoostActive,
                        Description = AppResources.PDFReportTypeVentilationSystem_Description2,
                        DescriptionSubscript = AppResources.PDFReportTypeVentilationSystem_Description2Subscript,
                        Value  = 1.0.ToString("F1")
                    },
                    new TypeVentilation()
                    {
                        Name = AppResources.PDFReportTypeVentilationSystem_NightBoostActive,
                        Description = AppResources.PDFReportTypeVentilationSystem_Description3,
                        DescriptionSubscript = AppResources.PDFReportTypeVentilationSystem_Description3Subscript,
                        Value = 1.0.ToString("F1")
                    },
                };
            }
            else
            {
                // Outside TheNetherlands, BoxDescription is used as it stands. The empty
                // description and value send this row to the loop's two-cell branch.
                typeVentilationList = new List<TypeVentilation>()
                {
                    new TypeVentilation()
                    {
                        Name = NornetixService.Instance.NornetixJSON.ProjectInformation?.VentilationSystemType != "" ? NornetixService.Instance.NornetixJSON.ProjectInformation?.VentilationSystemType : NornetixService.Instance.NornetixJSON.BoxDescription,
                        Description = "",
                        DescriptionSubscript = "",
                        Value = ""
                    },
                };
            }

            // Each entry's name becomes a bold, gray formatted-text cell, indented 3 and spaced 3
            // from the top.
            foreach (var type in typeVentilationList)
            {
                var name = new PdfFormattedTextBlock(type.Name, bold);
                var nameParagraph = new PdfFormattedParagraph(new PdfFormattedBlock[] { name });
                nameParagraph.SpacingBefore = 3;
                nameParagraph.LeftIndentation = 3;
                var nameContent = new PdfFormattedContent();
                nameContent.Paragraphs.Add(nameParagraph);

                var nameText = new PdfFlowTextContent(nameContent);
                nameText.Background = subtitleBackground;

                // A non-empty description gives three cells: the name, the description with its
                // subscript attached, and the centered value. The name and description cells are
                // shaded gray.
                if (type.Description != "")
                {
                    var des = new PdfFormattedTextBlock(type.Description, bold);
                    des.Subscript.Add(new PdfFormattedTextBlock(type.DescriptionSubscript, bold));
                    var desParagraph = new PdfFormattedParagraph(new PdfFormattedBlock[] { des });
                    desParagraph.SpacingBefore = 3;
                    desParagraph.LeftIndentation = 3;
                    var desContent = new PdfFormattedContent();
                    desContent.Paragraphs.Add(desParagraph);

                    var desText = new PdfFlowTextContent(desContent);
                    desText.Background = subtitleBackground;

                    // A fixed value of 1.0 is formatted with one decimal in the current culture,
                    // so it may read 1,0.
                    var val = new PdfFormattedTextBlock(type.Value, normal);
                    var valParagraph = new PdfFormattedParagraph(new PdfFormattedBlock[] { val });
                    valParagraph.SpacingBefore = 3;
                    valParagraph.LeftIndentation = 3;
                    valParagraph.HorizontalAlign = PdfStringHorizontalAlign.Center;
                    var valContent = new PdfFormattedContent();
                    valContent.Paragraphs.Add(valParagraph);
                    var valText = new PdfFlowTextContent(valContent);

                    var row5 = content.Rows.AddRowWithCells(nameText, desText, valText);
                    row5.Cells[0].Background = subtitleBackground;
                    row5.Cells[1].Background = subtitleBackground;
                }
                else
                {
                    // With no description, the row holds the name plus one empty cell spanning the
                    // last two columns.
                    var row = content.Rows.AddRowWithCells(nameText, "");
                    row.Cells[0].Background = subtitleBackground;
                    row.Cells[1].ColSpan = 2;
                }
            }

            return content;

        }

        /// <summary>
        /// Builds a one-row table naming the box. The official name of node 1, with tags stripped
        /// and in bold, sits next to the localized fan description, in columns of 50 and 50. It
        /// requires a node numbered 1 in Nodes, because the FirstOrDefault result is used directly.
        /// </summary>
        private static PdfFlowContent BuildTableNornetixBox()
        {

            PdfFont normal = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            PdfFont bold = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10);

            var content = new PdfFlowTableContent(2)
            {
                Border = new PdfPen(PdfRgbColor.Black, 0.5),
                OuterMargins = { Left = 30 },
                MinRowHeight = 16
            };
            (content.DefaultCell as PdfFlowTableStringCell).Font = normal;

            var row = content.Rows.AddRowWithCells(Regex.Replace(NornetixService.Instance.NornetixJSON.Nodes?.Where(w => w.node == 1).FirstOrDefault().NodeImageInfo.OfficialName, "<.*?>", string.Empty), AppResources.PDFReportNornetixBox_FanDescription);
            row.Cells[0].InnerMargins.Left = 5;
            (row.Cells[0] as PdfFlowTableStringCell).Font = bold;
            row.Cells[1].InnerMargins.Left = 5;

            content.Columns[0].Width = 50;
            content.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[0].HorizontalAlign = PdfGraphicAlign.Left;
            content.Columns[1].Width = 50;
            content.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[1].HorizontalAlign = PdfGraphicAlign.Left;

            return content;
        }

        /// <summary>
        /// Builds the fan power table with three columns (50/25/25). It uses one of two layouts,
        /// then adds one line per power measurement device.
        /// </summary>
        private static PdfFlowContent BuildTableProductID()
        {
            PdfFont normal = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            PdfFont bold = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10);

            var content = new PdfFlowTableContent(3)
            {
                Border = new PdfPen(PdfRgbColor.Black, 0.5),
                OuterMargins = { Left = 30 },
                MinRowHeight = 16
            };
            // Border set of white, zero-width pens, used to hide the empty corner cell and the
            // device rows.
            var noBorders = new PdfFlowContentBorders()
            {
                Bottom = new PdfPen(PdfRgbColor.White, 0),
                Top = new PdfPen(PdfRgbColor.White, 0),
                Left = new PdfPen(PdfRgbColor.White, 0),
                Right = new PdfPen(PdfRgbColor.White, 0)
            };
            (content.DefaultCell as PdfFlowTableStringCell).Font = normal;

            content.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[0].HorizontalAlign = PdfGraphicAlign.Left;
            content.Columns[0].Width = 50;
            content.Columns[1].Width = 25;
            content.Columns[2].Width = 25;

            // The calculated-and-measured layout applies only when the box is neither energy nor
            // eco, Performance.PowerMax is present and non-zero, and no measured power above 0
            // exists. For example, PowerMax 120 with BoxPowerMeasured 0 gives this layout, with
            // 120 under Calculated. BoxPowerMeasured 95 sends the table to the measured-only
            // layout, which shows 95.
            if ((!NornetixService.Instance.IsEnergy && !NornetixService.Instance.IsEco) && (NornetixService.Instance.NornetixJSON.Box?.Performance?.PowerMax != null && NornetixService.Instance.NornetixJSON.Box?.Performance?.PowerMax != 0 && !(NornetixService.Instance.NornetixJSON.BoxPowerMeasured > 0)))
            {
                // Header row: a borderless blank first cell, then two gray, bold, centered column
                // titles.
                var rowCalc = content.Rows.AddRowWithCells("", AppResources.PDFReportProductIDFanPower_ProductID_Calculated, AppResources.PDFReportProductIDFanPower_ProductID_Measured);
                rowCalc.Cells[0].InnerMargins.Left = 5;
                (rowCalc.Cells[0] as PdfFlowTableStringCell).Font = bold;
                (rowCalc.Cells[1] as PdfFlowTableStringCell).Font = bold;
                (rowCalc.Cells[2] as PdfFlowTableStringCell).Font = bold;
                rowCalc.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                rowCalc.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                rowCalc.Cells[2].VerticalAlign = PdfGraphicAlign.Center;
                rowCalc.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;
                rowCalc.Cells[0].Borders = noBorders;
                rowCalc.Cells[1].Background = subtitleBackground;
                rowCalc.Cells[2].Background = subtitleBackground;

                // The calculated column shows PowerMax, and the measured column stays empty in
                // this layout.
                var rowPowerCalc = content.Rows.AddRowWithCells(AppResources.PDFReportProductIDFanPower_ProductID_Power, NornetixService.Instance.NornetixJSON.Box?.Performance?.PowerMax, "");
                rowPowerCalc.Cells[0].InnerMargins.Left = 5;
                rowPowerCalc.Cells[0].Background = subtitleBackground;
                (rowPowerCalc.Cells[0] as PdfFlowTableStringCell).Font = bold;
                rowPowerCalc.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                rowPowerCalc.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                rowPowerCalc.Cells[2].VerticalAlign = PdfGraphicAlign.Center;
                rowPowerCalc.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;

                // Both voltage values are empty in this layout.
                var rowVoltageCalc = content.Rows.AddRowWithCells(AppResources.PDFReportProductIDFanPower_ProductID_Voltage, "", "");
                rowVoltageCalc.Cells[0].InnerMargins.Left = 5;
                rowVoltageCalc.Cells[0].Background = subtitleBackground;
                (rowVoltageCalc.Cells[0] as PdfFlowTableStringCell).Font = bold;
                rowVoltageCalc.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                rowVoltageCalc.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                rowVoltageCalc.Cells[2].VerticalAlign = PdfGraphicAlign.Center;
                rowVoltageCalc.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;
            }
            else
            {
                // Measured-only layout: each value cell spans the last two columns. Power and
                // voltage print their measured values only when above 0; otherwise the cell is
                // empty.
                var rowMeasured = content.Rows.AddRowWithCells("", AppResources.PDFReportProductIDFanPower_ProductID_Measured);
                rowMeasured.Cells[0].InnerMargins.Left = 5;
                (rowMeasured.Cells[0] as PdfFlowTableStringCell).Font = bold;
                (rowMeasured.Cells[1] as PdfFlowTableStringCell).Font = bold;
                rowMeasured.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                rowMeasured.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                rowMeasured.Cells[0].Borders = noBorders;
                rowMeasured.Cells[1].Background = subtitleBackground;
                rowMeasured.Cells[1].ColSpan = 2;

                var rowPowerMeasured = content.Rows.AddRowWithCells(AppResources.PDFReportProductIDFanPower_ProductID_Power, NornetixService.Instance.NornetixJSON.BoxPowerMeasured > 0 ? NornetixService.Instance.NornetixJSON.BoxPowerMeasured.ToString() : "");
                (rowPowerMeasured.Cells[0] as PdfFlowTableStringCell).Font = bold;
                rowPowerMeasured.Cells[0].InnerMargins.Left = 5;
                rowPowerMeasured.Cells[0].Background = subtitleBackground;
                rowPowerMeasured.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                rowPowerMeasured.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                rowPowerMeasured.Cells[1].ColSpan = 2;

                var rowVoltageMeasured = content.Rows.AddRowWithCells(AppResources.PDFReportProductIDFanPower_ProductID_Voltage, NornetixService.Instance.NornetixJSON.BoxVoltageMeasured > 0 ? NornetixService.Instance.NornetixJSON.BoxVoltageMeasured.ToString() : "");
                rowVoltageMeasured.Cells[0].InnerMargins.Left = 5;
                rowVoltageMeasured.Cells[0].Background = subtitleBackground;
                (rowVoltageMeasured.Cells[0] as PdfFlowTableStringCell).Font = bold;
                rowVoltageMeasured.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                rowVoltageMeasured.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                rowVoltageMeasured.Cells[1].ColSpan = 2;
            }

            // Adds one full-width, borderless row per power measurement device, indented 20. The
            // text variant with a date is used when the calibration date is not DateTime.MinValue,
            // formatted as dd/MM/yyyy.
            if (NornetixService.Instance.NornetixJSON?.PowerMeasurementDevices != null)
            {
                foreach (MeasurementDevice power in NornetixService.Instance.NornetixJSON.PowerMeasurementDevices)
                {
                    if (power.MeasurementDeviceCalibrationDate != DateTime.MinValue)
                    {
                        var rowPower = content.Rows.AddRowWithCells(string.Format(AppResources.PDFReportProductIDFanPower_CalibrationDeviceWithDate, power.MeasurementDeviceName, power.MeasurementDeviceCalibrationDate.ToString("dd/MM/yyyy")));
                        rowPower.Cells[0].InnerMargins.Left = 20;
                        rowPower.Cells[0].Borders = noBorders;
                        rowPower.Cells[0].ColSpan = 3;
                    }
                    else
                    {
                        var rowPower = content.Rows.AddRowWithCells(string.Format(AppResources.PDFReportProductIDFanPower_CalibrationDevice, power.MeasurementDeviceName));
                        rowPower.Cells[0].InnerMargins.Left = 20;
                        rowPower.Cells[0].Borders = noBorders;
                        rowPower.Cells[0].ColSpan = 3;
                    }
                }
            }

            return content;
        }
        /// <summary>
        /// Builds the quality-of-execution table (columns 50/25/25), which Init calls only for
        /// TheNetherlands. Energy boxes get one value column spanning two; other boxes get separate
        /// P3 and P4 columns. Rows depend on two ProjectInformation flags: if ProjectInformation is
        /// null or neither flag is set, both options are listed with an "O " prefix. If both flags
        /// are set, Quality2 wins because it is tested first.
        /// </summary>
        private static PdfFlowContent BuildTableQuality()
        {
            PdfFont normal = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            PdfFont bold = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10);

            var content = new PdfFlowTableContent(3)
            {
                Border = new PdfPen(PdfRgbColor.Black, 0.5),
                OuterMargins = { Left = 30 },
                MinRowHeight = 16
            };

            content.Columns[0].Width = 50;
            content.Columns[1].Width = 25;
            content.Columns[2].Width = 25;

            var noBorders = new PdfFlowContentBorders()
            {
                Bottom = new PdfPen(PdfRgbColor.White, 0),
                Top = new PdfPen(PdfRgbColor.White, 0),
                Left = new PdfPen(PdfRgbColor.White, 0),
                Right = new PdfPen(PdfRgbColor.White, 0)
            };
            (content.DefaultCell as PdfFlowTableStringCell).Font = normal;

            if (NornetixService.Instance.IsEnergy)
            {
                // Energy header: a borderless blank cell, then the MFactor title spanning both
                // value columns.
                var row = content.Rows.AddRowWithCells("", AppResources.PDFReportQualityExecution_MFactor);
                row.Cells[0].Borders = noBorders;
                row.Cells[1].ColSpan = 2;
                (row.Cells[1] as PdfFlowTableStringCell).Font = bold;
                row.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                row.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                row.Cells[1].Background = subtitleBackground;

                // With no choice recorded, both the vent adjustment and the duct airtightness rows
                // are listed, each prefixed "O ", with their energy texts spanning two columns.
                if (NornetixService.Instance.NornetixJSON.ProjectInformation == null || (!NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality1 && !NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality2))
                {
                    var rowReferenceVentExhaust = content.Rows.AddRowWithCells("O " + AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents, AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents_Energy);
                    rowReferenceVentExhaust.Cells[0].InnerMargins.Left = 5;
                    (rowReferenceVentExhaust.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowReferenceVentExhaust.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowReferenceVentExhaust.Cells[0].Background = subtitleBackground;
                    rowReferenceVentExhaust.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowReferenceVentExhaust.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowReferenceVentExhaust.Cells[1].ColSpan = 2;

                    var rowDuctAirtight = content.Rows.AddRowWithCells("O " + AppResources.PDFReportQualityExecution_InsuredDuctAirtightness, AppResources.PDFReportQualityExecution_InsuredDuctAirtightness_Energy);
                    rowDuctAirtight.Cells[0].InnerMargins.Left = 5;
                    (rowDuctAirtight.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowDuctAirtight.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowDuctAirtight.Cells[0].Background = subtitleBackground;
                    rowDuctAirtight.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowDuctAirtight.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowDuctAirtight.Cells[1].ColSpan = 2;
                }
                else if (NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality2)
                {
                    // Quality2 in energy mode shows the duct airtightness row, a borderless
                    // spacer, and then the leak values for supply and exhaust, each spanning two
                    // columns.
                    var rowDuctAirtight = content.Rows.AddRowWithCells(AppResources.PDFReportQualityExecution_InsuredDuctAirtightness, AppResources.PDFReportQualityExecution_InsuredDuctAirtightness_Energy);
                    rowDuctAirtight.Cells[0].InnerMargins.Left = 5;
                    (rowDuctAirtight.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowDuctAirtight.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowDuctAirtight.Cells[0].Background = subtitleBackground;
                    rowDuctAirtight.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowDuctAirtight.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowDuctAirtight.Cells[1].ColSpan = 2;

                    var newRow = content.Rows.AddRowWithCells("");
                    newRow.Cells[0].Borders = noBorders;
                    newRow.Cells[0].ColSpan = 3;

                    var rowSystemLeakageTestResultsSupply = content.Rows.AddRowWithCells(AppResources.PDFReportQualityExecution_2LeakSupply, NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality2LeakSupply);
                    rowSystemLeakageTestResultsSupply.Cells[0].InnerMargins.Left = 5;
                    (rowSystemLeakageTestResultsSupply.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowSystemLeakageTestResultsSupply.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowSystemLeakageTestResultsSupply.Cells[0].Background = subtitleBackground;
                    rowSystemLeakageTestResultsSupply.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowSystemLeakageTestResultsSupply.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowSystemLeakageTestResultsSupply.Cells[1].ColSpan = 2;

                    var rowSystemLeakageTestResultsExhaust = content.Rows.AddRowWithCells(AppResources.PDFReportQualityExecution_2LeakExhaust, NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality2LeakExhaust);
                    rowSystemLeakageTestResultsExhaust.Cells[0].InnerMargins.Left = 5;
                    (rowSystemLeakageTestResultsExhaust.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowSystemLeakageTestResultsExhaust.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowSystemLeakageTestResultsExhaust.Cells[0].Background = subtitleBackground;
                    rowSystemLeakageTestResultsExhaust.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowSystemLeakageTestResultsExhaust.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowSystemLeakageTestResultsExhaust.Cells[1].ColSpan = 2;
                }
                else if (NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality1)
                {
                    // Only Quality1 is set, so just the vent adjustment row is shown, without the
                    // prefix.
                    var rowReferenceVentExhaust = content.Rows.AddRowWithCells(AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents, AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents_Energy);
                    rowReferenceVentExhaust.Cells[0].InnerMargins.Left = 5;
                    (rowReferenceVentExhaust.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowReferenceVentExhaust.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowReferenceVentExhaust.Cells[0].Background = subtitleBackground;
                    rowReferenceVentExhaust.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowReferenceVentExhaust.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowReferenceVentExhaust.Cells[1].ColSpan = 2;
                }
            }
            else
            {
                // Other modes: the MFactor header spans both value columns, followed by a second
                // header row naming P3 and P4.
                var row = content.Rows.AddRowWithCells("", AppResources.PDFReportQualityExecution_MFactor);
                row.Cells[0].Borders = noBorders;
                row.Cells[1].ColSpan = 2;
                (row.Cells[1] as PdfFlowTableStringCell).Font = bold;
                row.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                row.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                row.Cells[1].Background = subtitleBackground;

                var rowPercentage = content.Rows.AddRowWithCells("", AppResources.PDFReportQualityExecution_P3, AppResources.PDFReportQualityExecution_P4);
                rowPercentage.Cells[0].Borders = noBorders;
                rowPercentage.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                rowPercentage.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                (rowPercentage.Cells[1] as PdfFlowTableStringCell).Font = bold;
                (rowPercentage.Cells[2] as PdfFlowTableStringCell).Font = bold;
                rowPercentage.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;
                rowPercentage.Cells[2].VerticalAlign = PdfGraphicAlign.Center;

                rowPercentage.Cells[1].Background = subtitleBackground;
                rowPercentage.Cells[2].Background = subtitleBackground;

                // With no choice recorded, both rows are listed with the "O " prefix and separate
                // P3 and P4 texts.
                if (NornetixService.Instance.NornetixJSON.ProjectInformation == null || (!NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality1 && !NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality2))
                {
                    var rowReferenceVentExhaust = content.Rows.AddRowWithCells("O " + AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents, AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents_P3, AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents_P4);
                    rowReferenceVentExhaust.Cells[0].InnerMargins.Left = 5;
                    (rowReferenceVentExhaust.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowReferenceVentExhaust.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowReferenceVentExhaust.Cells[0].Background = subtitleBackground;
                    rowReferenceVentExhaust.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowReferenceVentExhaust.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowReferenceVentExhaust.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;
                    rowReferenceVentExhaust.Cells[2].VerticalAlign = PdfGraphicAlign.Center;

                    var rowDuctAirtight = content.Rows.AddRowWithCells("O " + AppResources.PDFReportQualityExecution_InsuredDuctAirtightness, AppResources.PDFReportQualityExecution_InsuredDuctAirtightness_P3, AppResources.PDFReportQualityExecution_InsuredDuctAirtightness_P4);
                    rowDuctAirtight.Cells[0].InnerMargins.Left = 5;
                    (rowDuctAirtight.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowDuctAirtight.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowDuctAirtight.Cells[0].Background = subtitleBackground;
                    rowDuctAirtight.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowDuctAirtight.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowDuctAirtight.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;
                    rowDuctAirtight.Cells[2].VerticalAlign = PdfGraphicAlign.Center;
                }
                else if (NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality2)
                {
                    // Quality2 in other modes lists duct airtightness with P3 and P4 texts, a
                    // spacer, and only the exhaust leak value, spanning two columns.
                    var rowDuctAirtight = content.Rows.AddRowWithCells(AppResources.PDFReportQualityExecution_InsuredDuctAirtightness, AppResources.PDFReportQualityExecution_InsuredDuctAirtightness_P3, AppResources.PDFReportQualityExecution_InsuredDuctAirtightness_P4);
                    rowDuctAirtight.Cells[0].InnerMargins.Left = 5;
                    (rowDuctAirtight.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowDuctAirtight.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowDuctAirtight.Cells[0].Background = subtitleBackground;
                    rowDuctAirtight.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowDuctAirtight.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowDuctAirtight.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;
                    rowDuctAirtight.Cells[2].VerticalAlign = PdfGraphicAlign.Center;

                    var newRow = content.Rows.AddRowWithCells("");
                    newRow.Cells[0].Borders = noBorders;
                    newRow.Cells[0].ColSpan = 3;

                    var rowSystemLeakageTestResultsExhaust = content.Rows.AddRowWithCells(AppResources.PDFReportQualityExecution_2LeakExhaust, NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality2LeakExhaust);
                    rowSystemLeakageTestResultsExhaust.Cells[0].InnerMargins.Left = 5;
                    (rowSystemLeakageTestResultsExhaust.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowSystemLeakageTestResultsExhaust.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowSystemLeakageTestResultsExhaust.Cells[0].Background = subtitleBackground;
                    rowSystemLeakageTestResultsExhaust.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowSystemLeakageTestResultsExhaust.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowSystemLeakageTestResultsExhaust.Cells[1].ColSpan = 2;
                }
                else if (NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality1)
                {
                    // Only Quality1 is set, so the vent adjustment row is shown with P3 and P4
                    // texts.
                    var rowReferenceVentExhaust = content.Rows.AddRowWithCells(AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents, AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents_P3, AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents_P4);
                    rowReferenceVentExhaust.Cells[0].InnerMargins.Left = 5;
                    (rowReferenceVentExhaust.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (rowReferenceVentExhaust.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    rowReferenceVentExhaust.Cells[0].Background = subtitleBackground;
                    rowReferenceVentExhaust.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    rowReferenceVentExhaust.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    rowReferenceVentExhaust.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;
                    rowReferenceVentExhaust.Cells[2].VerticalAlign = PdfGraphicAlign.Center;

                }
            }
            return content;
        }


        /// <summary>
        /// Builds an airflow table from the static ZoneList. It has a header with requested and
        /// measured columns, a bold row per zone followed by an indented row per exhaust vent, a
        /// totals row, and one line per flow measurement device. Init calls it once per list, so
        /// everything shown comes from what ZoneList holds at call time. When ZoneList is null,
        /// only the header row is produced.
        /// </summary>
        private static PdfFlowContent BuildZoneList()
        {
            PdfFont normal = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            PdfFont bold = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10);

            PdfFlowContentBorders noBorders = new PdfFlowContentBorders();
            noBorders.Bottom = new PdfPen(PdfRgbColor.White, 0);
            noBorders.Top = new PdfPen(PdfRgbColor.White, 0);
            noBorders.Left = new PdfPen(PdfRgbColor.White, 0);
            noBorders.Right = new PdfPen(PdfRgbColor.White, 0);

            PdfFlowTableContent content = new PdfFlowTableContent(3);
            content.Border = new PdfPen(PdfRgbColor.Black, 0.5);
            content.OuterMargins.Left = 30;
            content.MinRowHeight = 16;
            (content.DefaultCell as PdfFlowTableStringCell).Font = normal;

            content.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[0].HorizontalAlign = PdfGraphicAlign.Left;
            content.Columns[0].Width = 50;
            content.Columns[1].Width = 25;
            content.Columns[2].Width = 25;

            var row = content.Rows.AddRowWithCells("", AppResources.PDFReportExhaustAirflows_RequestedFlow, AppResources.PDFReportExhaustAirflows_MeasuredFlow);
            row.Cells[1].Background = subtitleBackground;
            row.Cells[2].Background = subtitleBackground;
            row.Cells[0].Borders = noBorders;
            row.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
            row.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
            (row.Cells[1] as PdfFlowTableStringCell).Font = bold;
            row.Cells[2].VerticalAlign = PdfGraphicAlign.Center;
            row.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;
            (row.Cells[2] as PdfFlowTableStringCell).Font = bold;

            // Running totals for the totals row; they are accumulated zone by zone in the loop
            // below.
            int requestedFlow = 0;
            int? measuredFlow = 0;

            if (ZoneList != null)
            {
                foreach (var zone in ZoneList)
                {

                    // The zone label starts from the official name of the zone's node, with tags
                    // stripped. That node must exist in Nodes.
                    var name = Regex.Replace(NornetixService.Instance.NornetixJSON.Nodes?.Where(w => w.node == zone.NodeInfo.node).FirstOrDefault().NodeImageInfo.OfficialName, "<.*?>", string.Empty);

                    // In energy mode, ZoneID 1 and -1 replace the node name with the localized
                    // exhaust and supply names.
                    if (NornetixService.Instance.IsEnergy && zone.ZoneID == 1)
                    {
                        name = AppResources.WizardStep3CEtaNameEnergy;
                    }
                    else if (NornetixService.Instance.IsEnergy && zone.ZoneID == -1)
                    {
                        name = AppResources.WizardStep3CSupNameEnergy;
                    }
                    // NR is the node number as text. In energy mode it is replaced by SUP, ETA,
                    // SUP1 or SUP2 for ZoneIDs -1, 1, 67 and 68; any other ZoneID keeps the node
                    // number.
                    int node = zone.NodeInfo.node;
                    string NR = node.ToString();
                    if (NornetixService.Instance.IsEnergy)
                    {
                        switch (zone.ZoneID)
                        {
                            case -1:
                                NR = "SUP";
                                break;
                            case 1:
                                NR = "ETA";
                                break;
                            case 67:
                                NR = "SUP1";
                                break;
                            case 68:
                                NR = "SUP2";
                                break;
                        }
                    }
                    // The title is the name, then ": " plus ZoneName for nodes other than 1
                    // (nothing is added when ZoneName is empty), then NR in parentheses. For
                    // example, name Box, node 3 and ZoneName Kitchen give "Box: Kitchen (3)",
                    // while node 1 gives "Box (1)".
                    var title = name + ((zone.NodeInfo.node != 1 ? (zone.ZoneName != "" ? ": " : "") + zone.ZoneName : "")) + " (" + NR + ")";

                    if (zone.ExhaustVents != null)
                    {
                        // The requested column shows the sum of the vents' desired values, falling
                        // back to ZoneFlow when that sum is 0. The measured column shows the
                        // summed measured values, or a blank at 0. For example, desired values of
                        // 30 and 45 with measured values of 0 and 40 print 75 and 40.
                        int? zoneFlow = zone.ExhaustVents.Sum(v => v.ValueDesired);
                        int? zoneFlowMeasured = zone.ExhaustVents.Sum(v => v.ValueMeasured);

                        row = content.Rows.AddRowWithCells(title, zoneFlow == 0 ? zone.ZoneFlow : zoneFlow, zoneFlowMeasured == 0 ? "" : zoneFlowMeasured.ToString());
                        (row.Cells[1] as PdfFlowTableStringCell).Font = bold;
                        (row.Cells[2] as PdfFlowTableStringCell).Font = bold;
                    }
                    else
                    {
                        // A zone without a vent list shows its ZoneFlow as requested and a blank
                        // measured cell.
                        row = content.Rows.AddRowWithCells(title, zone.ZoneFlow, "");
                        (row.Cells[1] as PdfFlowTableStringCell).Font = bold;
                        (row.Cells[2] as PdfFlowTableStringCell).Font = bold;
                    }

                    // Totals: for a zone with vents, the desired and measured sums are added, and
                    // a zero sum adds nothing. For a zone without a vent list, ZoneFlow is added
                    // to the requested total. In the example above, requestedFlow grows by 75 and
                    // measuredFlow by 40.
                    if (zone.ExhaustVents != null)
                    {
                        var zoneFlowMeasured = zone.ExhaustVents.Sum(v => v.ValueMeasured);
                        if (zoneFlowMeasured != 0)
                        {
                            measuredFlow += zoneFlowMeasured;
                        }

                        var zoneFlow = zone.ExhaustVents.Sum(v => v.ValueDesired);
                        if (zoneFlow != 0) requestedFlow += zoneFlow;
                    }
                    else
                    {
                        requestedFlow += zone.ZoneFlow;
                    }

                    row.Cells[0].InnerMargins.Left = 5;
                    (row.Cells[0] as PdfFlowTableStringCell).Font = bold;
                    (row.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                    row.Cells[0].Background = subtitleBackground;
                    row.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                    row.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                    row.Cells[2].VerticalAlign = PdfGraphicAlign.Center;
                    row.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;

                    if (zone.ExhaustVents != null)
                    {
                        // Each vent gets its own row, indented 15 and prefixed "> ". Zero values
                        // are shown as blank cells.
                        foreach (var vent in zone.ExhaustVents)
                        {

                            row = content.Rows.AddRowWithCells("> " + vent.Name, vent.ValueDesired != 0 ? vent.ValueDesired.ToString() : "", vent.ValueMeasured != 0 ? vent.ValueMeasured.ToString() : "");
                            row.Cells[0].InnerMargins.Left = 15;
                            (row.Cells[0] as PdfFlowTableStringCell).Font = bold;
                            (row.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                            row.Cells[0].Background = subtitleBackground;
                            row.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                            row.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                            row.Cells[2].VerticalAlign = PdfGraphicAlign.Center;
                            row.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;
                        }
                    }
                }

                // The measured total prints as a blank cell when it stayed 0; the requested total
                // is always printed.
                if (measuredFlow == 0)
                {
                    row = content.Rows.AddRowWithCells(AppResources.PDFReportExhaustAirflows_Total, requestedFlow, "");
                }
                else
                {
                    row = content.Rows.AddRowWithCells(AppResources.PDFReportExhaustAirflows_Total, requestedFlow, measuredFlow);
                }
                (row.Cells[0] as PdfFlowTableStringCell).Font = bold;
                row.Cells[0].InnerMargins.Left = 5;
                (row.Cells[1] as PdfFlowTableStringCell).Font = bold;
                row.Cells[1].HorizontalAlign = PdfGraphicAlign.Center;
                row.Cells[1].VerticalAlign = PdfGraphicAlign.Center;
                (row.Cells[2] as PdfFlowTableStringCell).Font = bold;
                row.Cells[2].HorizontalAlign = PdfGraphicAlign.Center;
                row.Cells[2].VerticalAlign = PdfGraphicAlign.Center;

                row.Cells[0].Background = subtitleBackground;
                row.Cells[1].Background = subtitleBackground;
                row.Cells[2].Background = subtitleBackground;

                // The code gives the first device row a 0.5 black top line, separating the device
                // list from the totals row. It then clears the flag so that later rows are given a
                // white, zero-width top.
                var switchColor = true;

                if (NornetixService.Instance.NornetixJSON?.FlowMeasurementDevices != null)
                {
                    foreach (MeasurementDevice flow in NornetixService.Instance.NornetixJSON.FlowMeasurementDevices)
                    {
                        // Device rows follow the same rule as the power devices: the date is
                        // included in dd/MM/yyyy unless it equals DateTime.MinValue.
                        if (flow.MeasurementDeviceCalibrationDate != DateTime.MinValue)
                        {
                            row = content.Rows.AddRowWithCells(string.Format(AppResources.PDFReportProductIDFanPower_CalibrationDeviceWithDate, flow.MeasurementDeviceName, flow.MeasurementDeviceCalibrationDate.ToString("dd/MM/yyyy")));
                            row.Cells[0].InnerMargins.Left = 20;
                            row.Cells[0].Borders = noBorders;
                            row.Cells[0].ColSpan = 3;
                            if (switchColor)
                            {
                                row.Cells[0].Borders.Top = new PdfPen(PdfRgbColor.Black, 0.5);
                                switchColor = false;
                            }
                            else
                            {
                                row.Cells[0].Borders.Top = new PdfPen(PdfRgbColor.White, 0);
                            }
                        }
                        else
                        {
                            row = content.Rows.AddRowWithCells(string.Format(AppResources.PDFReportProductIDFanPower_CalibrationDevice, flow.MeasurementDeviceName));
                            row.Cells[0].InnerMargins.Left = 20;
                            row.Cells[0].Borders = noBorders;
                            row.Cells[0].ColSpan = 3;
                            if (switchColor)
                            {
                                row.Cells[0].Borders.Top = new PdfPen(PdfRgbColor.Black, 0.5);
                                switchColor = false;
                            }
                            else
                            {
                                row.Cells[0].Borders.Top = new PdfPen(PdfRgbColor.White, 0);
                            }
                        }
                    }
                }
            }

            return content;
        }

        /// <summary>
        /// Builds the installer table with five columns (20/30/20/15/15) from
        /// NornetixJSONList.InstallerInformation, a different source from the project data used
        /// above. Rows cover the company, the calibrated-by name, the company number with a Yes or
        /// No for VentilationReporter, a spacer, the address, and the postal code with city. When
        /// VentilationReporter is true, it also adds a reporter row and a signature area.
        /// </summary>
        private static PdfFlowContent BuildInstallerInfo()
        {
            PdfFont normal = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            PdfFont bold = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10);

            PdfFlowContentBorders noBorders = new PdfFlowContentBorders();
            noBorders.Bottom = new PdfPen(PdfRgbColor.White, 0);
            noBorders.Top = new PdfPen(PdfRgbColor.White, 0);
            noBorders.Left = new PdfPen(PdfRgbColor.White, 0);
            noBorders.Right = new PdfPen(PdfRgbColor.White, 0);

            PdfFlowTableContent content = new PdfFlowTableContent(5);
            content.Border = new PdfPen(PdfRgbColor.Black, 0.5);
            content.OuterMargins.Left = 30;
            content.MinRowHeight = 16;
            (content.DefaultCell as PdfFlowTableStringCell).Font = normal;

            content.Columns[0].Width = 20;
            content.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[0].HorizontalAlign = PdfGraphicAlign.Left;
            content.Columns[1].Width = 30;
            content.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[1].HorizontalAlign = PdfGraphicAlign.Left;
            content.Columns[2].Width = 20;
            content.Columns[2].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[2].HorizontalAlign = PdfGraphicAlign.Left;
            content.Columns[3].Width = 15;
            content.Columns[3].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[3].HorizontalAlign = PdfGraphicAlign.Left;
            content.Columns[4].Width = 15;
            content.Columns[4].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[4].HorizontalAlign = PdfGraphicAlign.Left;

            (content.DefaultCell as PdfFlowTableStringCell).Font = normal;

            // A single value spans the last four columns, so the company name uses the full width.
            var row = content.Rows.AddRowWithCells(AppResources.InstallerInfoPage_Company, NornetixService.Instance.NornetixJSONList.InstallerInformation?.InstallerCompany);
            row.Cells[0].InnerMargins.Left = 5;
            row.Cells[0].Background = subtitleBackground;
            (row.Cells[0] as PdfFlowTableStringCell).Font = bold;
            row.Cells[1].InnerMargins.Left = 5;
            row.Cells[1].ColSpan = 4;

            var row1 = content.Rows.AddRowWithCells(AppResources.PDFReportProjectInfo_CalibratedBy, NornetixService.Instance.NornetixJSONList.InstallerInformation?.InstallerName);
            row1.Cells[0].InnerMargins.Left = 5;
            row1.Cells[0].Background = subtitleBackground;
            (row1.Cells[0] as PdfFlowTableStringCell).Font = bold;
            row1.Cells[1].InnerMargins.Left = 5;
            row1.Cells[1].ColSpan = 4;

            // VentilationReporter reads Yes only when InstallerInformation exists and its flag is
            // true. The label spans two columns, so the four cells fill all five columns and the
            // value lands in the last one.
            var row2 = content.Rows.AddRowWithCells(AppResources.InstallerInfoPage_CompanyNumber, NornetixService.Instance.NornetixJSONList.InstallerInformation?.InstallerCompanyNumber, AppResources.InstallerInfoPage_VentilationReporter, NornetixService.Instance.NornetixJSONList.InstallerInformation != null && NornetixService.Instance.NornetixJSONList.InstallerInformation.VentilationReporter ? AppResources.ApplicationYes : AppResources.ApplicationNo);
            row2.Cells[0].InnerMargins.Left = 5;
            row2.Cells[0].Background = subtitleBackground;
            (row2.Cells[0] as PdfFlowTableStringCell).Font = bold;
            (row2.Cells[0] as PdfFlowTableStringCell).Multiline = true;
            row2.Cells[1].InnerMargins.Left = 5;
            row2.Cells[2].InnerMargins.Left = 5;
            row2.Cells[2].Background = subtitleBackground;
            (row2.Cells[2] as PdfFlowTableStringCell).Font = bold;
            (row2.Cells[2] as PdfFlowTableStringCell).Multiline = true;
            row2.Cells[2].ColSpan = 2;
            row2.Cells[3].InnerMargins.Left = 5;

            // Full-width spacer with only a 0.5 black top line, separating the identity rows from
            // the address rows.
            var rowNewLine = content.Rows.AddRowWithCells("");
            rowNewLine.Cells[0].Borders = noBorders;
            rowNewLine.Cells[0].ColSpan = 5;
            rowNewLine.Cells[0].Borders.Top = new PdfPen(PdfRgbColor.Black, 0.5);

            var row3 = content.Rows.AddRowWithCells(AppResources.PDFReportProjectInfo_Address, NornetixService.Instance.NornetixJSONList.InstallerInformation?.InstallerStreetNr);
            row3.Cells[0].InnerMargins.Left = 5;
            row3.Cells[0].Background = subtitleBackground;
            (row3.Cells[0] as PdfFlowTableStringCell).Font = bold;
            row3.Cells[1].InnerMargins.Left = 5;
            row3.Cells[1].ColSpan = 4;
            (row3.Cells[1] as PdfFlowTableStringCell).Multiline = true;

            // The city value spans the last two columns, so this four-cell row fills all five.
            var row4 = content.Rows.AddRowWithCells(AppResources.PDFReportProjectInfo_Postalcode, NornetixService.Instance.NornetixJSONList.InstallerInformation?.InstallerPostalcode, AppResources.PDFReportProjectInfo_City, NornetixService.Instance.NornetixJSONList.InstallerInformation?.InstallerCity);
            row4.Cells[0].InnerMargins.Left = 5;
            row4.Cells[0].Background = subtitleBackground;
            (row4.Cells[0] as PdfFlowTableStringCell).Font = bold;
            row4.Cells[1].InnerMargins.Left = 5;
            (row4.Cells[1] as PdfFlowTableStringCell).Multiline = true;
            row4.Cells[2].InnerMargins.Left = 5;
            row4.Cells[2].Background = subtitleBackground;
            (row4.Cells[2] as PdfFlowTableStringCell).Font = bold;
            (row4.Cells[2] as PdfFlowTableStringCell).Multiline = true;
            row4.Cells[3].InnerMargins.Left = 5;
            row4.Cells[3].ColSpan = 2;

            // The signature area appears only for a ventilation reporter, using the same
            // null-and-flag test as the Yes/No cell.
            if (NornetixService.Instance.NornetixJSONList.InstallerInformation != null && NornetixService.Instance.NornetixJSONList.InstallerInformation.VentilationReporter)
            {
                var rowNewLine2 = content.Rows.AddRowWithCells("");
                rowNewLine2.Cells[0].Borders = noBorders;
                rowNewLine2.Cells[0].ColSpan = 5;
                rowNewLine2.Cells[0].Borders.Top = new PdfPen(PdfRgbColor.Black, 0.5);

                // The reporter row shows the installer name and a Date label whose value cell is
                // empty and spans two columns.
                var row5 = content.Rows.AddRowWithCells(AppResources.PDFReportProjectInfo_VentilationReporter, NornetixService.Instance.NornetixJSONList.InstallerInformation?.InstallerName, AppResources.PDFReportProjectInfo_Date, "");
                row5.Cells[0].InnerMargins.Left = 5;
                row5.Cells[0].Background = subtitleBackground;
                (row5.Cells[0] as PdfFlowTableStringCell).Font = bold;
                (row5.Cells[0] as PdfFlowTableStringCell).Multiline = true;
                row5.Cells[1].InnerMargins.Left = 5;
                row5.Cells[2].InnerMargins.Left = 5;
                row5.Cells[2].Background = subtitleBackground;
                (row5.Cells[2] as PdfFlowTableStringCell).Font = bold;
                (row5.Cells[2] as PdfFlowTableStringCell).Multiline = true;
                row5.Cells[3].InnerMargins.Left = 5;
                row5.Cells[3].ColSpan = 2;

                // Signature block: the label and a blank cell spanning four columns both span
                // three rows. The two empty rows added next supply those rows, giving a box at
                // least 3 × 16 = 48 units tall.
                var row6 = content.Rows.AddRowWithCells(AppResources.PDFReportAutograph, "");
                row6.Cells[0].InnerMargins.Left = 5;
                row6.Cells[0].RowSpan = 3;
                row6.Cells[0].Background = subtitleBackground;
                (row6.Cells[0] as PdfFlowTableStringCell).Font = bold;
                row6.Cells[1].ColSpan = 4;
                row6.Cells[1].RowSpan = 3;

                content.Rows.AddRowWithCells("");
                content.Rows.AddRowWithCells("");

            }

            return content;
        }

        /// <summary>
        /// Builds a one-column, borderless disclaimer table in 8-point Helvetica with multiline
        /// cells. It holds a bold title row followed by the disclaimer text.
        /// </summary>
        private static PdfFlowContent BuildDisclaimerTable()
        {
            PdfFont normal = new PdfStandardFont(PdfStandardFontFace.Helvetica, 8);
            PdfFont bold = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 8);

            // The regular font draws text in plain fill mode.
            normal.TextRenderingMode = Xfinium.Pdf.Graphics.Text.PdfTextRenderingMode.Fill;

            PdfFlowTableContent content = new PdfFlowTableContent(1);
            content.Border = new PdfPen(PdfRgbColor.White, 0);
            content.MinRowHeight = 16;

            content.Columns[0].Width = 100;

            (content.DefaultCell as PdfFlowTableStringCell).Font = normal;
            (content.DefaultCell as PdfFlowTableStringCell).Multiline = true;
            content.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[0].HorizontalAlign = PdfGraphicAlign.Left;

            var row = content.Rows.AddRowWithCells(AppResources.PDFReport_DisclaimerTitle);
            (row.Cells[0] as PdfFlowTableStringCell).Font = bold;

            content.Rows.AddRowWithCells(AppResources.PDFReport_DisclaimerText);

            return content;
        }

        /// <summary>
        /// Awaits the StreamImageSource's stream delegate while a loading dialog is shown; the
        /// using block closes the dialog once the await completes or throws. It returns null when
        /// the source has no stream delegate, which makes Init skip the header and footer. Init
        /// passes no token, so the default is used.
        /// </summary>
        private static async Task<Stream> GetStreamFromImageSourceAsync(StreamImageSource imageSource, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (imageSource.Stream != null)
            {
                using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading, null, null, true))
                {
                    return await imageSource.Stream(cancellationToken);
                }
            }
            return null;
        }
    }
}
