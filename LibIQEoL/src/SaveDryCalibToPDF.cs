/*
 * Declares an empty class that holds no state.
 */
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using OxyPlot;
using OxyPlot.Wpf;

namespace Lib_IQ_EoL
{
    public class SaveDryCalibToPDF
    {
        public SaveDryCalibToPDF() { }
    }
}
