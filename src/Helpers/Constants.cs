/*
 * String constants used across the app: the element names of the host-list XML file (a TaskList
 * root holding Resource entries, each with a Host and a DownloadLocation child), the pieces joined
 * into the FTP download URL and its credentials, a block of field-name and label strings, and the
 * computed path of the host-list file. MainWindow builds, queries and edits the XML file using
 * only these names. If one of these element-name values changes, files already saved with the old
 * name are no longer found by those queries.
 */
using System;

namespace ObdaVel.Helpers
{
    public class Constants
    {
        public const string Ready = "Ready";
        public const string Host = "Host";
        /// <summary>
        /// TaskList is the single root element and Resource is each host entry under it.
        /// LoadPrivibexConfigurationFile reads them with the XPath "/TaskList/Resource", so
        /// Resource entries must be direct children of the root.
        /// </summary>
        public const string TaskList = "TaskList";
        public const string Resource = "Resource";
        /// <summary>
        /// This is the XML element name for an entry's folder. It is kept separate from the
        /// window's downloadLocation label, which holds the same folder text in the UI.
        /// </summary>
        public const string DownloadLocationXML = "DownloadLocation";
        /// <summary>
        /// This remote path is appended directly to the scheme and host text with no separator of
        /// its own. Its leading slashes supply the separator between the host and the path.
        /// </summary>
        public const string FileName = "//flash//icdm/log//ClSpindle.irl";
        /// <summary>
        /// PerformCheck requires the combined scheme and host text to contain this value and not to
        /// equal it exactly. The bare value alone therefore counts as a missing host.
        /// </summary>
        public const string FTP = "ftp://";
        /// <summary>
        /// MainWindow compares the download result with the localized resource string named
        /// "Success", not with this constant.
        /// </summary>
        public const string Success = "Success";
        /// <summary>
        /// The leading backslash lets this name be appended to a folder path that has no trailing
        /// separator.
        /// </summary>
        public const string CycleLog = "\\QE_QM_EOR_cyclelog.csv";
        public const string Comma = ",";
        /// <summary>
        /// From here through RedundancyBitField each value equals its member name. The only
        /// exceptions are the three members ending in 1b, whose values leave out that suffix.
        /// </summary>
        public const string ComponentId = "ComponentId";
        public const string UniqueID = "UniqueID";
        public const string JobId = "JobId";
        public const string CycleNumber = "CycleNumber";
        public const string PowerheadCycleNumber = "PowerheadCycleNumber";
        public const string PowerheadNumber = "PowerheadNumber";
        public const string SpindleNumber1b = "SpindleNumber";
        public const string ConfigNumber1b = "ConfigNumber";
        public const string StepNumber1b = "StepNumber";
        public const string TimeStamp = "TimeStamp";
        public const string TimeZoneOffset = "TimeZoneOffset";
        public const string CycleResult = "CycleResult";
        public const string MeasuredTorque = "MeasuredTorque";
        public const string TorqueResult = "TorqueResult";
        public const string MeasuredAngle = "MeasuredAngle";
        public const string TotalAngle = "TotalAngle";
        public const string AngleResult = "AngleResult";
        public const string PeakCurrent = "PeakCurrent";
        public const string CycleTime = "CycleTime";
        public const string Strategy = "Strategy";
        public const string TorqueHighLimit = "TorqueHighLimit";
        public const string TorqueLowLimit = "TorqueLowLimit";
        public const string AngleHighLimit = "AngleHighLimit";
        public const string AngleLowLimit = "AngleLowLimit";
        public const string ControlPoint = "ControlPoint";
        public const string DownshiftSpeed = "DownshiftSpeed";
        public const string DualSlopeAHighLimit = "DualSlopeAHighLimit";
        public const string DualSlopeALowLimit = "DualSlopeALowLimit";
        public const string DualSlopeBHighLimit = "DualSlopeBHighLimit";
        public const string DualSlopeBLowLimit = "DualSlopeBLowLimit";
        public const string GradientHighLimit = "GradientHighLimit";
        public const string GradientLowLimit = "GradientLowLimit";
        public const string TareCompensation = "TareCompensation";
        public const string FinalSlope = "FinalSlope";
        public const string TorqueAtSeat = "TorqueAtSeat";
        public const string AngleAtSeat = "AngleAtSeat";
        public const string MinDragTorque = "MinDragTorque";
        public const string PeakSlope = "PeakSlope";
        public const string PrevailingTorqueSlope = "PrevailingTorqueSlope";
        public const string PeakCutInTorque = "PeakCutInTorque";
        public const string PeakPrevailingTorque = "PeakPrevailingTorque";
        public const string AveragePrevailingTorque = "AveragePrevailingTorque";
        public const string PeakDragTorque = "PeakDragTorque";
        public const string AverageDragTorque = "AverageDragTorque";
        public const string Barcode = "Barcode";
        public const string TotalGangCount = "TotalGangCount";
        public const string CurrentGangCount = "CurrentGangCount";
        public const string TorqueUnits = "TorqueUnits";
        public const string ShutdownCode = "ShutdownCode";
        public const string PlausibilityCheck = "PlausibilityCheck";
        public const string PlausibilityHighPass = "PlausibilityHighPass";
        public const string PlausibilityLowPass = "PlausibilityLowPass";
        public const string StepType = "StepType";
        public const string GradientLowLimitPass = "GradientLowLimitPass";
        public const string GradientHighLimitPass = "GradientHighLimitPass";
        public const string DualSlopeBLowPass = "DualSlopeBLowPass";
        public const string DualSlopeBHighPass = "DualSlopeBHighPass";
        public const string DualSlopeALowPass = "DualSlopeALowPass";
        public const string DualSlopeAHighPass = "DualSlopeAHighPass";
        public const string Gradient = "Gradient";
        public const string DualSlope = "DualSlope";
        public const string UnusualFault = "UnusualFault";
        public const string MotorTorqueConstTest = "MotorTorqueConstTest";
        public const string FreeSpeedTestPass = "FreeSpeedTestPass";
        public const string AngleLowPass = "AngleLowPass";
        public const string AngleHighPass = "AngleHighPass";
        public const string TorqueLowPass = "TorqueLowPass";
        public const string TorqueHighPass = "TorqueHighPass";
        public const string CyclePassFail = "CyclePassFail";
        public const string LastStep = "LastStep";
        public const string Tr = "Tr";
        public const string FreeSpeed = "FreeSpeed";
        public const string ShiftdownSpeed = "ShiftdownSpeed";
        public const string MaxToolSpeed = "MaxToolSpeed";
        public const string ToolSerialNumber = "ToolSerialNumber";
        public const string NonControllingPeakTorque = "NonControllingPeakTorque";
        public const string NonControllingPeakAngle = "NonControllingPeakAngle";
        public const string RedundancyBitField = "RedundancyBitField";
        /// <summary>
        /// These are plain display words for results and switch states.
        /// </summary>
        public const string Pass = "Pass";
        public const string Fail = "Fail";
        public const string Yes = "Yes";
        public const string No = "No";
        public const string Off = "Off";
        public const string On = "On";
        /// <summary>
        /// These are unit labels whose values differ from their member names in case and spelling.
        /// For example, FT holds "Ft-lbs" and KGCM holds "Kg-cm".
        /// </summary>
        public const string NM = "Nm";
        public const string Deg = "Deg";
        public const string FT = "Ft-lbs";
        public const string IN = "In-lbs";
        public const string KG = "Kg-m";
        public const string KGCM = "Kg-cm";
        /// <summary>
        /// DownloadLogsfromController passes these two values as the FTP user name and password.
        /// </summary>
        public const string UserName = "<FTP_USER>";
        public const string Pwd = "<FTP_PASSWORD>";
        public const string Invalid = "Invalid";
        /// <summary>
        /// This value contains a space and '#', so it cannot serve as an XML element name the way
        /// the names above do.
        /// </summary>
        public const string RecordID = "Record #";

        /// <summary>
        /// The file lives under CommonApplicationData, so every Windows user on the machine shares
        /// one host list. Its folder must match the one created in CreatePrivibexConfigurationFile.
        /// </summary>
        public static string PrivibexResourceFile { get; } = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ObdaVel\PrivibexResources.xml";
    }
}
