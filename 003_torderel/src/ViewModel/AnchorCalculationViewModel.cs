/*
 * Wraps the static AnchorComputer calls that look up reference lists and run the anchor
 * computation. The constructor sets the report and image folders, the region and the language on
 * AnchorComputer, and the list, description and computation calls that follow run with that setup.
 * ComputeAnchors and GenerateReport each set the standard and the report switch again before
 * computing, because these are static calls and their settings carry over from one call to the
 * next. Both send the input XML as UTF-8 bytes to AC_Compute and pass its result code to
 * CheckResult, which turns any nonzero code into an exception.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using torderel.Model.ExternalComputer;

namespace torderel.ViewModel
{
    public class AnchorCalculationViewModel: BaseViewModel
    {
        /// <summary>
        /// Runs on every construction, so each new instance sets the folders, region and language
        /// again through static calls, and the last values set are the ones used.
        /// </summary>
        public AnchorCalculationViewModel()
        {
            AnchorComputer.AC_Init(AnchorSettings.Instance.ReportsDir, AnchorSettings.Instance.ImageDir);
            AnchorComputer.AC_SetRegion(App.Region);
            AnchorComputer.AC_SetLanguage( App.Lang );
        }

		#region "Interface methods"

		/// <summary>
		/// The library fills the array through the out parameter; AnchorViewModel later passes the
		/// position of the chosen city in this list to GetWindArea.
		/// </summary>
		public ObservableCollection<string> GetCities()
        {
            string[] cities;
            AnchorComputer.AC_GetCitiesList(out cities);
            return new ObservableCollection<string>(cities.Select(s => ToCP1250(s)));
        }

        public ObservableCollection<string> GetTerrains()
        {
            string[] terrains;
            AnchorComputer.AC_GetTerrainCategoryList( out terrains );
            return new ObservableCollection<string>(terrains.Select(s => ToCP1250(s)));
        }

        public ObservableCollection<string> GetWinds()
        {
            string[] winds;
            AnchorComputer.AC_GetWindAreaCategoryList( out winds );
            return new ObservableCollection<string>(winds.Select( s => ToCP1250(s)));
        }

        /// <summary>
        /// The library returns a pointer to a UTF-16 string, which is copied into a managed string;
        /// a zero pointer gives null.
        /// </summary>
        public string GetTerrainDescription(int index)
        {
            IntPtr intPtr = AnchorComputer.AC_GetTerrainCategoryDescriptionUni(index);
            return Marshal.PtrToStringUni(intPtr);
        }

        /// <summary>
        /// Returns the library's category number for the city; AnchorViewModel subtracts one from
        /// it to get an index into the wind area list.
        /// </summary>
        public int GetWindArea(int cityIndex)
        {
            return AnchorComputer.AC_GetWindAreaCategoryForCity(cityIndex);
        }

        /// <summary>
        /// Turns off report output (false, -1) so that only XML is produced. Any nonzero result
        /// makes CheckResult throw, and the exception goes to the caller, which shows the message.
        /// </summary>
        public string ComputeAnchors(string xmlData, string standard)
        {
            // Set standard
            AnchorComputer.AC_SetStandardByCode(standard);
			
			// Disable report generation
            AnchorComputer.AC_SetComputationReportEnabled(false, -1);

            // allocate output buffers
            StringBuilder xmlOutput = new StringBuilder(xmlData.Length * 5);
            // The output capacity is five times the input length, so 2,000 input characters give
            // 10,000, and that capacity is the output size passed to AC_Compute. A result of -33
            // maps to the insufficient output buffer message.
            byte[] reportFilenameBuffer = new byte[1000];

            byte[] xmlInput = Encoding.UTF8.GetBytes(xmlData);

            // perform computation
            int result = AnchorComputer.AC_Compute(xmlInput, xmlOutput, (uint)xmlOutput.Capacity, reportFilenameBuffer, (uint)reportFilenameBuffer.Length);

            CheckResult(result);

            return xmlOutput.ToString();
        }

        /// <summary>
        /// Turns on report output (true, 0) and computes. Unlike ComputeAnchors, errors from
        /// CheckResult and from the file name lookup are caught here and shown in a message box, so
        /// the caller gets no exception.
        /// </summary>
        public void GenerateReport(string xmlData, string standard)
        {
            // Set standard
            AnchorComputer.AC_SetStandardByCode(standard);

            // Set report enabled
            AnchorComputer.AC_SetComputationReportEnabled(true, 0);

            // allocate output buffers
            StringBuilder xmlOutput = new StringBuilder(xmlData.Length * 5);
            byte[] pnReportFilenameBuffer = new byte[1000];

            byte[] xmlInput = Encoding.UTF8.GetBytes(xmlData);

            // perform computation to generate report
            int result = AnchorComputer.AC_Compute(xmlInput, xmlOutput, (uint)xmlOutput.Capacity, pnReportFilenameBuffer, (uint)pnReportFilenameBuffer.Length);
            try
            {
                CheckResult(result);
                System.Threading.Thread.Sleep(200);
                // get report filename
                IntPtr reportPtr = AnchorComputer.AC_GetLastSuccessfulReportFileName();
                // The report name comes from AC_GetLastSuccessfulReportFileName and is read as an
                // ANSI string. The buffer filled by AC_Compute is not read.
                string reportFileName = Marshal.PtrToStringAnsi(reportPtr);
                System.Threading.Thread.Sleep(200);
                // open report file
                OpenFile(reportFileName);
            }
			catch (Exception ex)
            {
                ShowErrorMsg(ex.Message);
            }
        }
		
		#endregion

            /// <summary>
            /// Zero means success and returns without doing anything. The listed negative codes map
            /// to fixed texts, and -25 and -40 map to entries in the settings string dictionary,
            /// whose indexer throws KeyNotFoundException if the key is absent. Any other code,
            /// positive ones included, gives "ERROR". For example, -33 throws an Exception whose
            /// message is "ERR_INSUFFICIENT_OUTPUT_BUFFER_LENGTH".
            /// </summary>
            protected void CheckResult(int result)
        {
            if (result != 0)
            {
                string errMessage = "ERROR";
                switch (result)
                {
                    case -1:
                        errMessage = "ERR_EMPTY_INPUT_GEOMETRY";
                        break;
                    case -2:
                        errMessage = "ERR_INVALID_INSULATION_TYPE";
                        break;
                    case -3:
                        errMessage = "ERR_INVALID_WIND_CAT_TYPE";
                        break;
                    case -4:
                        errMessage = "ERR_INVALID_MONTAGE_TYPE";
                        break;
                    case -5:
                        errMessage = "ERR_INVALID_UNDERLAY_TYPE";
                        break;
                    case -6:
                        errMessage = "ERR_INVALID_TERRAIN_TYPE";
                        break;
                    case -7:
                        errMessage = "ERR_INVALID_IN_SITU_FORCE";
                        break;
                    case -8:
                        errMessage = "ERR_INVALID_SANDWICH_DEF_ID";
                        break;
                    case -10:
                        errMessage = "ERR_WIND_CAT_5";
                        break;
                    case -11:
                        errMessage = "Není možno stanovit počet kotev zjednodušeným výpočetem, protože budova je vyšší než 38 m.";
                        break;
                    case -16:
                        errMessage = "ERR_INVALID_SYSTEMKLASSE";
                        break;
                    case -17:
                        errMessage = "ERR_INVALID_ANCHORAGE_SCHEME";
                        break;
                    case -18:
                        errMessage = "ERR_INVALID_SANDWICH_DENSITY";
                        break;
                    case -25:
                        errMessage = AnchorSettings.Instance.Strings["ANCHORAGE_FAILED_25"];
                        break;
                    case -30:
                        errMessage = "ERR_INVALID_STRING_INPUT";
                        break;
                    case -33:
                        errMessage = "ERR_INSUFFICIENT_OUTPUT_BUFFER_LENGTH";
                        break;
                    case -34:
                        errMessage = "ERR_INSUFFICIENT_OUTPUT_REPORT_BUFFER_LENGTH";
                        break;
                    case -40:
                        errMessage = AnchorSettings.Instance.Strings["ERR_ANCHOR_CANNOT_GENERATE"];
                        break;
                    default:
                        break;
                }
                throw new Exception(errMessage);
            }
        }

        protected string ToCP1250(string input)
        {
            return input;
        }
    }
}
