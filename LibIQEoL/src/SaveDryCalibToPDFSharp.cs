/*
 * Builds a one-page calibration certificate as a PDF. The graph control is first saved as a PNG
 * beside the output file. A logo, label/value rows, a heading, that graph image and a method
 * description are then drawn top to bottom, and the saved PDF is opened. Vertical placement comes
 * from a row counter that AddTextLine advances by reference.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media.TextFormatting;

namespace Lib_IQ_EoL {
    public static class SaveDryCalibToPDFSharp {

        #region temporary parameters
        static int Y_St = 90;   // start point of Y writing position
        static int Y_Line = 18;  // write character the line space.
        #endregion

        #region create a PDF file
        /// <summary>
        /// The PNG goes into the output folder under a fixed name, so each call overwrites the
        /// previous one; it is read back onto the page before saving.
        /// </summary>
        public static void CreatePDFFile(TestConfig cfg, CalibPDFSheetData dat, UcGraph ucPlotErrTrump, string PDFout) {

            // copy graph
            FileInfo fii = new FileInfo(PDFout);
            string outPath = Path.Combine(fii.Directory.FullName, "ErrTrumpet.png");
            ucPlotErrTrump.SaveAsImage(outPath, 2400, 1900, 300);

            // set parameters
            PdfDocument document = new PdfDocument();
            document.Info.Title = "Calibration Certification";
            PdfPage page = document.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page);
            XFont font = new XFont("Segoe UI", 11);



            // -------------------------------------- start draw PDF -------------------------------
            // load the logo
            Stream logoStream = System.Windows.Application.GetResourceStream(TC_Base.doGetImageUriFromResource("Lib_IQ_EoL", "Resources/brimerelLogo.png")).Stream;
            XImage image = XImage.FromStream(logoStream);

            // draw the logo
            int ratioLogo = 11; // ratio of width of logo
            // The page keeps a 20-point margin on each side and the logo a fixed 11:1 ratio, so a
            // 595-point-wide page gives a logo 555 wide and about 50.5 high.
            double width = page.Width - 40;
            double height = width / ratioLogo;
            gfx.DrawImage(image, 20, 20, width, height);
            image.Dispose();
            logoStream.Dispose();


            // current Y write position
            int Y_step = 0;

            // add a simple text  "Company:"
            AddTextLine(gfx, font, ref Y_step, "Company:", "Example Instruments GmbH");

            // draw result of calibration user information in line basis
            AddTextLine(gfx, font, ref Y_step, "User:", dat.User);
            AddTextLine(gfx, font, ref Y_step, "Date/Time:", dat.CalibDate);
            AddTextLine(gfx, font, ref Y_step, "Device:", dat.Device);
            AddTextLine(gfx, font, ref Y_step, "S-No:", dat.S_No);
            AddTextLine(gfx, font, ref Y_step, "Ref Std. S-No:", dat.RefStd);

            string fwVer = dat.FirmwareVer1 + " / " + dat.FirmwareVer2;
            // The third version is appended only when it lacks that marker, giving e.g. "1.0 /
            // 2.0" or "1.0 / 2.0 / 3.0".
            if (!dat.FirmwareVer3.Contains("F001")) {
                fwVer += " / " + dat.FirmwareVer3;
            }
            AddTextLine(gfx, font, ref Y_step, "Firmware Ver:", fwVer);
            AddTextLine(gfx, font, ref Y_step, "Rheowin Ver:", dat.RheoWinVer);


            // Heading of result graph
            XRect rect = new XRect(30, Y_St + (Y_step + 3) * Y_Line, page.Width - 30, 0);
            // With eight header rows the heading sits at 90 + 11 * 18 = 288; its rect has zero
            // height, so the text is centred on that line.
            gfx.DrawString("Torque Accuracy", new XFont("Segoe UI", 14, XFontStyleEx.Bold), XBrushes.Black, rect, XStringFormats.Center);

            // Draw the result graph
            XImage image2 = XImage.FromFile(outPath);
            // The graph's top uses 30 points per row rather than Y_Line, giving (8 + 2) * 30 =
            // 300, so adding header rows shifts heading and graph by different amounts.
            gfx.DrawImage(image2, 30, (Y_step + 2) * 30, page.Width - 60, 450);
            image2.Dispose();

            // Moves the row counter past the graph, from 8 to 37 with eight header rows: row 37
            // starts at 90 + 37 * 18 = 756, below the graph's bottom at 300 + 450 = 750.
            Y_step += 29;

            // descripe graph
            AddTextLine(gfx, font, ref Y_step, "Calibration method:", "");

            // The sentence is built from the device type and air flag, then drawn as one label
            // with an empty value column.
            string descStr = "Calibration was performed by direct comparison of QUADELIN ";
            // MARS or VT
            if (cfg.DevType == LibENET.eDevType.MARS) {
                descStr += "MARSIQ";
            } else {
                descStr += "Viscotester iQ";
            }
            // AIR device
            if (cfg.IsAirDevice) {
                descStr += " AIR";
            }
            descStr += " with the reference standard.";
            AddTextLine(gfx, font, ref Y_step, descStr, "");
            AddTextLine(gfx, font, ref Y_step, "Reference Standard S.- No. : " + dat.RefStd, "");

            // Added only for runs that leave device parameters unchanged.
            if (cfg.IsOnlyDryCalibTest) {
                string destDryCalib = "Verification of an existing calibration, device parameters are not changed.";
                AddTextLine(gfx, font, ref Y_step, destDryCalib, "");
            }

            // draw page number
            rect = new XRect(page.Width / 2 - 25, page.Height - 50, 50, Y_Line);
            // The page number is drawn in a 50-wide box centred horizontally, with its bottom 50
            // points above the page edge.
            gfx.DrawString("1/1", font, XBrushes.Black, rect, XStringFormats.BottomCenter);

            // save the document
            document.Save(PDFout);

            // open the PDF report
            Process.Start(new ProcessStartInfo(PDFout) { UseShellExecute = true });
        }

        /// <summary>
        /// Draws the label at x = 30 and the value at x = 180, bottom-aligned in the row's 18-point
        /// band, then advances the counter; row 0 spans 90 to 108. DrawString does not wrap, so
        /// text longer than the 50-wide boxes runs past them.
        /// </summary>
        private static void AddTextLine(XGraphics gfx, XFont font, ref int lCount, string text, string text2 = "") {
            XRect rect = new XRect(30, Y_St + lCount * Y_Line, 50, Y_Line);
            gfx.DrawString(text, font, XBrushes.Black, rect, XStringFormats.BottomLeft);
            // draw second item
            rect = new XRect(180, Y_St + lCount * Y_Line, 50, Y_Line);
            gfx.DrawString(text2, font, XBrushes.Black, rect, XStringFormats.BottomLeft);

            lCount++;
        }

        #endregion

    }
}
