namespace Talmemex.Devices.Readers.FingerprintScanner
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DPUruNet;

    public class DigitalPersonaFingerprintScanner : IDisposable
    {
        /// <summary>
        /// All readers contained by system
        /// </summary>
        private ReaderCollection readers;
        private Reader reader;
        private Fmd captureFmd;
        private Fmd lastCaptureFmd;

        /// <summary>
        /// Event declared for when new capture is added which can be called from programs using the scanner
        /// </summary>
        public event EventHandler CaptureAdded;

        /// <summary>
        /// Constructor setting up reader group
        /// </summary>
        public DigitalPersonaFingerprintScanner()
        {
            this.InitializeReader();
        }

        /// <summary>
        /// Biometric device description
        /// </summary>
        public Reader.ReaderDescription Description { get; private set; }

        /// <summary>
        /// Maximum resolution in dpi that a fingerprint reader supports
        /// </summary>
        public int MaxResolutionDPI { get; private set; }

        /// <summary>
        /// Function created in order to add to the event CaptureAdded
        /// </summary>
        /// <param name="e">fingerpint capture information</param>
        public virtual void OnCaptureAdded(EventArgs e)
        {
            if (this.CaptureAdded != null)
            {
                this.CaptureAdded(this, e);
            }
        }

        /// <summary>
        /// Get Reader and set it up.
        /// </summary>
        public void InitializeReader()
        {
            this.readers = ReaderCollection.GetReaders();

            if (this.readers.Count < 1)
            {
                // Thrown from the constructor too, so creating a scanner with no reader attached
                // fails before any object is returned.
                throw new Exception("No fingerprint scanner hardware detected on the system. Please re-check connections and retry");
            }

            this.reader = this.readers.FirstOrDefault();

            if (this.reader != null)
            {
                // Exclusive priority keeps other processes from capturing on this reader while
                // this instance holds it open.
                this.reader.Open(Constants.CapturePriority.DP_PRIORITY_EXCLUSIVE);
                // GetStatus runs after Reset so that reader.Status is filled in before
                // CheckReaderStatus reads it.
                this.reader.Reset();
                this.reader.GetStatus();
            }
        }

        /// <summary>
        /// Get Capture info for a specific capture
        /// </summary>
        /// <param name="fmdInfo">Capture output from digital persona</param>
        /// <returns>Dictionary for capture information</returns>
        public Dictionary<string, string> GetCaptureInfo(Fmd fmdInfo)
        {
            var information = new Dictionary<string, string>();

            if (fmdInfo != null)
            {
                // The cast to Fingerbase is needed to reach the raw template bytes; the value is
                // their count, not their content.
                information.Add("Bytes", ((Fingerbase)fmdInfo).Bytes.Count().ToString());
                information.Add("Height", fmdInfo.Height.ToString());
                information.Add("Width", fmdInfo.Width.ToString());

                // Minutiae count and quality come only from the first view, and these keys are
                // left out when the template has no views.
                if (fmdInfo.Views.Count > 0)
                {
                    var firstFingerprintViewMeasurement = fmdInfo.Views.FirstOrDefault();
                    information.Add("MinutiaeCount", firstFingerprintViewMeasurement.MinutiaeCount.ToString());
                    information.Add("Quality", firstFingerprintViewMeasurement.Quality.ToString());
                }
            }

            return information;
        }

        /// <summary>
        /// Get Capture for most recently added capture
        /// </summary>
        /// <returns>Retun Dictionary for capture information</returns>
        public Dictionary<string, string> GetCaptureInfo()
        {
            return this.GetCaptureInfo(this.captureFmd);
        }

        /// <summary>
        /// Boolean for whether fingerprints can be compared or not
        /// </summary>
        /// <returns>True if fingerprint comparison is possible. False if not</returns>
        public bool CanCompare()
        {
            // Both slots must hold a template; this is the same condition under which the
            // parameterless TryCompare does not throw.
            return this.captureFmd != null && this.lastCaptureFmd != null;
        }

        /// <summary>
        /// Get Capture for last added capture
        /// </summary>
        /// <returns>Capture information Dictionary</returns>
        public Dictionary<string, string> GetLastCaptureInfo()
        {
            return this.GetCaptureInfo(this.lastCaptureFmd);
        }

        /// <summary>
        /// Check Status of hardware
        /// </summary>
        public void CheckReaderStatus()
        {
            // A null Status means GetStatus has not filled it in; any state other than ready stops
            // capture before the reader is used.
            if (reader.Status == null || reader.Status.Status != Constants.ReaderStatuses.DP_STATUS_READY)
            {
                throw new Exception("Reader Error, Device not registered");
            }

            if (this.reader.Description != null)
            {
                this.Description = this.reader.Description;
            }

            if (this.reader.Capabilities != null)
            {
                // Picks the highest resolution the reader lists, so capture always asks for the
                // best resolution. An empty list leaves it at 0.
                this.MaxResolutionDPI = this.reader.Capabilities.Resolutions.OrderByDescending(item => item).FirstOrDefault();
            }
        }

        /// <summary>
        /// Calibrate the reader
        /// </summary>
        public void Calibrate()
        {
            if (this.reader != null)
            {
                this.reader.Calibrate();
                // Calibration can change the device state, so the status is read again afterwards.
                this.reader.GetStatus();
            }
        }

        /// <summary>
        /// Generate Fmd(Fingerprint Minutiae Data) from Fid(Fingerprint image from biometric device) format
        /// </summary>
        /// <param name="captureResult">Fingerprint information captured</param>
        /// <param name="fmd">output out fmd</param>
        /// <returns>Boolean for successfully creating Fmd or not</returns>
        public bool TryGenerateFmdFromFid(CaptureResult captureResult, out Fmd fmd)
        {
            bool convertedSuccess = false;
            fmd = null;

            if (captureResult != null)
            {
                // Templates are always made in ISO format, so XML saved here compares only with
                // templates of that format.
                DataResult<Fmd> dataResult = FeatureExtraction.CreateFmdFromFid(captureResult.Data, Constants.Formats.Fmd.ISO);

                if (dataResult.ResultCode == Constants.ResultCode.DP_SUCCESS)
                {
                    fmd = dataResult.Data;
                    convertedSuccess = true;
                }
            }
            else
            {
                throw new Exception("No capture exists to convert, please input a fingerprint to continue");
            }

            return convertedSuccess;
        }

        /// <summary>
        /// Try to create a fingerprint
        /// </summary>
        /// <returns>Returns a string with the status of the capture</returns>
        public string TryCaptureFingerprint()
        {
            var captureSuccess = false;
            this.CheckReaderStatus();

            // Waits up to 5000 ms for a finger. The result code is checked only together with
            // quality below, so a timeout or failure still returns a quality string rather than
            // throwing.
            CaptureResult captureResult = this.reader.Capture(Constants.Formats.Fid.ISO, Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT, 5000, this.MaxResolutionDPI);

            // Only a good-quality image is turned into a template; any other quality leaves both
            // stored templates as they were.
            if (captureResult.ResultCode == Constants.ResultCode.DP_SUCCESS && captureResult.Quality == Constants.CaptureQuality.DP_QUALITY_GOOD)
            {
                Fmd fmdCaptured = null;

                if (this.TryGenerateFmdFromFid(captureResult, out fmdCaptured))
                {
                    this.AddNewCapture(fmdCaptured);
                    captureSuccess = true;
                }
            }

            if (captureSuccess)
            {
                return Constants.CaptureQuality.DP_QUALITY_GOOD.ToString();
            }

            // Reached when capture or extraction failed. If extraction fails on a good image, this
            // still reports the good quality even though nothing was stored.
            return captureResult.Quality.ToString();
        }

        /// <summary>
        /// Function to add new capture to the scanner, which will then trigger the event CaptureAdded.
        /// </summary>
        /// <param name="captureResultFmd">Output from Fmd from capture</param>
        public void AddNewCapture(Fmd captureResultFmd)
        {
            // Shifts the current template into the previous slot, so the two slots always hold the
            // two newest templates. The first capture leaves the previous slot empty.
            if (this.captureFmd != null)
            {
                this.lastCaptureFmd = this.captureFmd;
            }

            this.captureFmd = captureResultFmd;

            // Raised for every template added, including ones loaded from XML, not only for live
            // captures.
            this.OnCaptureAdded(EventArgs.Empty);
        }

        /// <summary>
        /// Get most recent capture in serialized xml format
        /// </summary>
        /// <returns>string of xml serialized data</returns>
        public string GetSerializedFmd()
        {
            string serializedXml = string.Empty;

            if (this.captureFmd != null)
            {
                serializedXml = Fmd.SerializeXml(this.captureFmd);
            }
            else
            {
                throw new Exception("No fingerprint entered, please enter a fingerprint");
            }

            return serializedXml;
        }

        /// <summary>
        /// Add Fingerprint from serialized xml string input
        /// </summary>
        /// <param name="serializedXml">xml serialized fmd data</param>
        public void SetSerializedFmd(string serializedXml)
        {
            // A stored template goes through AddNewCapture. It therefore pushes the current
            // capture into the previous slot, and the next TryCompare() compares the stored
            // template against it.
            Fmd fmdDataFromDatabase = Fmd.DeserializeXml(serializedXml);

            if (fmdDataFromDatabase != null)
            {
                this.AddNewCapture(fmdDataFromDatabase);
            }
        }

        /// <summary>
        /// Try to compare the top two fingerprints that have been captured, captureResult, and the fingerprint before that, last capture
        /// </summary>
        /// <param name="score">int value, where lower the value the better the fit, the higher the value the worse the fit </param>
        /// <returns>Boolean for success to compare fingerprints</returns>
        public bool TryCompare(out int score)
        {
            bool comparisonSuccess = false;
            score = 0;

            if (this.lastCaptureFmd != null && this.captureFmd != null)
            {
                // View index 0 is used on both sides, so only the first view of each template is
                // compared.
                CompareResult comparisonOfRecentCaptures = Comparison.Compare(this.captureFmd, 0, this.lastCaptureFmd, 0);

                if (comparisonOfRecentCaptures.ResultCode == Constants.ResultCode.DP_SUCCESS)
                {
                    comparisonSuccess = true;
                    // A lower score means a closer match. The score is 0 when the comparison
                    // fails, so check the return value before trusting a 0.
                    score = comparisonOfRecentCaptures.Score;
                }
            }
            else
            {
                throw new Exception("No comparison fingerprint available, please input a comparison fingerprint");
            }

            return comparisonSuccess;
        }

        /// <summary>
        /// Gets the comparison score of the last capture to the capture object in the serialized xml format
        /// </summary>
        /// <param name="score">int value, where lower the value the better the fit, the higher the value the worse the fit</param>
        /// <param name="serializedXml">xml serialized fmd data</param>
        /// <returns>Boolean based on comparison success</returns>
        public bool TryCompare(out int score, string serializedXml)
        {
            bool comparisonSuccess = false;
            score = 0;
            // Unlike SetSerializedFmd, this template is compared only and never stored, so both
            // slots stay unchanged.
            Fmd fmdDataFromDatabase = Fmd.DeserializeXml(serializedXml);

            if (fmdDataFromDatabase != null && this.captureFmd != null)
            {
                CompareResult comparisonOfStoredFingerprintAndCapture = Comparison.Compare(this.captureFmd, 0, fmdDataFromDatabase, 0);

                if (comparisonOfStoredFingerprintAndCapture.ResultCode == Constants.ResultCode.DP_SUCCESS)
                {
                    comparisonSuccess = true;
                    score = comparisonOfStoredFingerprintAndCapture.Score;
                }
            }
            else
            {
                // Also reached when the XML gives no template, not only when nothing has been
                // captured.
                throw new Exception("No comparison fingerprint available, please input a comparison fingerprint");
            }

            return comparisonSuccess;
        }

        /// <summary>
        /// Dispose of reader and readers objects
        /// </summary>
        public void Dispose()
        {
            // Both objects are disposed, so this instance cannot be used again afterwards; calling
            // InitializeReader again is the only way to get a reader.
            this.readers.Dispose();
            this.reader.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
