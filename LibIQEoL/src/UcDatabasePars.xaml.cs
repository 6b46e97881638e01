/*
 * Builds and queries a stacked list of database-parameter rows taken from a TestConfig. AddParams
 * must run first: it rebuilds the rows, one Uc_DB_Par per DB_Result entry, and keeps them in both
 * the visible panel and a private list. The other methods find a row by matching its lblName label
 * text to a field name, then read it, write it or recolour it. MarkEmptySerialNoFields checks the
 * config values of serial-number-type fields and highlights the empty ones.
 */
using LibENET;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lib_IQ_EoL
{
    /// <summary>
    /// Interaction logic for UcDatabasePars.xaml
    /// </summary>
    public partial class UcDatabasePars : UserControl
    {
        /// <summary>
        /// Holds the same rows as spPars, in the same order, so rows can be found by field name
        /// without walking the panel's UIElement children.
        /// </summary>
        private ObservableCollection<Uc_DB_Par> listPars = new ObservableCollection<Uc_DB_Par>();
        public UcDatabasePars()
        {
            InitializeComponent();
        }
        public void AddParams(TestConfig cfg, string serNo)
        {
            // Both collections are cleared together so that the list and the panel stay in step
            // when the config is loaded again.
            listPars.Clear();
            spPars.Children.Clear();
            for (int i = 0; i < cfg.DB_Result.Count; i++)
            {
                AddParam(cfg.DB_Result[i],cfg,serNo);
            }
        }
        public void PaintRow(string fieldName, Brush newColor)
        {
            // The first row whose label text equals fieldName exactly wins, so a duplicate field
            // name only ever reaches its first row.
            var res = listPars.Where(s => s.lblName.Content.ToString() == fieldName).FirstOrDefault();
            res.lblVal.Background = newColor;
        }
        private void AddParam(DB_Par par, TestConfig cfg, string serNo)
        {
            var ucPar = new Uc_DB_Par(par, cfg, serNo);
            listPars.Add(ucPar);
            spPars.Children.Add(ucPar);
        }
        public string GetParamVal(string fieldName)
        {
            string val = "";
            try
            {
                // When no row matches or the lookup throws, the exception message is logged and
                // the empty-string default is returned.
                val = listPars.Where(s => s.lblName.Content.ToString() == fieldName).FirstOrDefault().lblVal.Text;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return val;
        }
        public bool  SetParamVal(string fieldName, string valToSet)
        {
            bool res = false;
            try
            {
                // Returns true only when a matching row was found and WriteParam completed without
                // throwing; in every other case the result stays false.
                var par = listPars.Where(s => s.lblName.Content.ToString() == fieldName).FirstOrDefault();
                par.WriteParam(valToSet);
                res = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return res;
        }
        public bool MarkEmptySerialNoFields(TestConfig cfg)
        {
            bool dataComplete = true;
            // Collects entries by substring. An entry matching several patterns is added more than
            // once; for example "Serien-Nr Nf-Sensor" also contains "Serien", so it is checked and
            // painted twice.
            var listParsToCheck = cfg.DB_Result.Where(s => s.FieldName.Contains("Serien")).ToList();
            listParsToCheck.AddRange(cfg.DB_Result.Where(s => s.FieldName.Contains("Luftlager-Nummer")).ToList());
            listParsToCheck.AddRange(cfg.DB_Result.Where(s => s.FieldName.Contains("Sachnummer Stativ")).ToList());
            listParsToCheck.AddRange(cfg.DB_Result.Where(s => s.FieldName.Contains("Serien-Nr Nf-Sensor")).ToList());
            for (int i = 0; i < listParsToCheck.Count; i++)
            {
                // Tests the Value held in the config entry, not the text shown in the row.
                if (listParsToCheck[i].Value == "")
                {

                    PaintRow(listParsToCheck[i].FieldName, System.Windows.Media.Brushes.Salmon);
                    dataComplete = false;
                }
            }
            return dataComplete;
        }
    }
}
