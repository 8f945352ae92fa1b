/*
 * Turns a binary cycle log into a CSV file. The byte buffer is cut into fixed 279-byte records,
 * and each record with a nonzero cycle number is decoded field by field from fixed byte offsets
 * into one comma-separated line under a fixed header. The public entry point asks the user through
 * a dialog before replacing an existing file, then hands the buffer to the writer. Torque values
 * are converted into the unit given by a code inside the same record. Most other floats are
 * rounded to two decimals, and numeric codes become text through the enums and small mapping
 * helpers at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using ObdaVel.Properties;

namespace ObdaVel.Helpers
{
    /// <summary>
    /// Holds static members only; its one piece of shared state is the resource manager that
    /// supplies the dialog text.
    /// </summary>
    public static class CycleLogParser
    {
        #region Members
        /// <summary>
        /// Looks up localized strings in the project's resource set; here it supplies the overwrite
        /// prompt's message and caption.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(Resources));
        #endregion

        #region Methods
        /// <summary>
        /// Returns false only when the file already exists and the user answers No; in every other
        /// case it writes the file and returns true. Errors while writing are not caught here and
        /// reach the caller. Because it shows a modal MessageBox, it has to run where a WPF dialog
        /// can be displayed.
        /// </summary>
        public static bool CreateCycleLogCSVFile(string fileName, byte[] byteData)
        {
            if (File.Exists(fileName))
            {
                if (MessageBox.Show(ResourceManager.GetString("Overwrite"), ResourceManager.GetString("Alert"),
                                              MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    DownloadLog(fileName, byteData);
                    return true;
                }
                else
                    return false;
            }
            else
            {
                DownloadLog(fileName, byteData);
                return true;
            }
        }

        private static void DownloadLog(string fileName, byte[] byteData)
        {
            // FileMode.Create truncates an existing file, so the overwrite question must come
            // before this call; the stream is closed when the writer below is disposed.
            FileStream fs = new FileStream(fileName, FileMode.Create);

            // With 600 input bytes this yields three records: bytes 0–278, bytes 279–557 and a
            // 42-byte tail 558–599. Every record read below needs at least 260 bytes, which is
            // where the field at offset 249 ends.
            Byte[][] Sublists = SplitToSublists(byteData);

            using (StreamWriter wr = new StreamWriter(fs))
            {
                wr.WriteLine(CreateHeader());
                for (int i = 0; i < Sublists.Length; i++)
                {
                    // Records whose cycle number at offset 32 is zero are skipped, but the record
                    // number in the first column still comes from i, so it counts skipped records
                    // too.
                    uint PowerheadCycleNumber = BitConverter.ToUInt32(Sublists[i].SubArray(32, 4), 0);
                    //Sanity Check
                    if (PowerheadCycleNumber != 0)
                    {
                        uint powerheadNumber = BitConverter.ToUInt32(Sublists[i].SubArray(40, 4), 0);
                        ushort configNumber = BitConverter.ToUInt16(Sublists[i].SubArray(48, 2), 0);
                        // Kept as a one-byte array; only its first element goes into the line.
                        byte[] stepNumber = Sublists[i].SubArray(50, 1);
                        ushort stepType = BitConverter.ToUInt16(Sublists[i].SubArray(51, 2), 0);
                        ushort gradientLowLimitPass = BitConverter.ToUInt16(Sublists[i].SubArray(53, 2), 0);
                        // The time stamp comes from two fields. Offset 55 holds seconds since
                        // 1970, converted to a local DateTime. Offset 59 holds seconds whose hour
                        // and minute are added to that result. Example: 52200 at offset 59 is 14 h
                        // 30 min after the epoch, so 14 hours and 30 minutes are added and its
                        // seconds are dropped.
                        int timeStamp = BitConverter.ToInt32(Sublists[i].SubArray(59, 4), 0);
                        // The int is multiplied by a long constant, so the tick count is computed
                        // as a long; a negative count gives an instant before 1970.
                        TimeSpan t = TimeSpan.FromTicks(timeStamp * TimeSpan.TicksPerSecond);
                        DateTime result = new DateTime(1970, 1, 1).Add(t);
                        DateTime date = GetDateTime(BitConverter.ToInt32(Sublists[i].SubArray(55, 4), 0)).AddHours(result.Hour);
                        DateTime timeStampResult = date.AddMinutes(result.Minute);
                        // A negative value lands before 1970-01-01, so its Hour is read from the
                        // previous day. For -3600 the result is 1969-12-31 23:00, which adds 23
                        // hours, and one day is then taken back off.
                        if (timeStamp.ToString().Contains("-"))
                            timeStampResult = timeStampResult.AddDays(-1);
                        // ToBoolean is true for any nonzero byte, so any nonzero value at offset
                        // 63 reports Pass.
                        string cycleResult = GetCycleResult(BitConverter.ToBoolean(Sublists[i].SubArray(63, 1), 0));
                        // The unit code at offset 228 is read before the torque fields because
                        // every torque value and limit below is converted with it; an unknown code
                        // makes those values 0 and the unit column empty.
                        uint torqueUnits = BitConverter.ToUInt32(Sublists[i].SubArray(228, 4), 0);
                        float measuredTorque = ConvertTorqueValue(BitConverter.ToSingle(Sublists[i].SubArray(64, 4), 0), torqueUnits);
                        string torqueResult = GetTorqueResult(Sublists[i].SubArray(68, 1));
                        float measuredAngle = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(69, 4), 0));
                        float peakCurrent = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(73, 4), 0));
                        string angleResult = GetAngleResult(Sublists[i].SubArray(77, 1));
                        float cycleTime = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(78, 4), 0));
                        float totalGangTime = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(82, 4), 0));
                        string strategy = GetStrategy(BitConverter.ToUInt32(Sublists[i].SubArray(86, 4), 0));
                        float torqueHighLimit = ConvertTorqueValue(BitConverter.ToSingle(Sublists[i].SubArray(90, 4), 0), torqueUnits);
                        float torqueLowLimit = ConvertTorqueValue(BitConverter.ToSingle(Sublists[i].SubArray(94, 4), 0), torqueUnits);
                        float angleHighLimit = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(98, 4), 0));
                        float angleLowLimit = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(102, 4), 0));
                        float controlPoint = ConvertTorqueValue(BitConverter.ToSingle(Sublists[i].SubArray(106, 4), 0), torqueUnits);
                        float finalSlope = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(110, 4), 0));
                        float torqueAtSeat = ConvertTorqueValue(BitConverter.ToSingle(Sublists[i].SubArray(114, 4), 0), torqueUnits);
                        float angleAtSeat = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(118, 4), 0));
                        float minDragTorque = ConvertTorqueValue(BitConverter.ToSingle(Sublists[i].SubArray(122, 4), 0), torqueUnits);
                        float peakSlope = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(126, 4), 0));
                        float peakTorque = ConvertTorqueValue(BitConverter.ToSingle(Sublists[i].SubArray(130, 4), 0), torqueUnits);
                        float averageDragTorque = ConvertTorqueValue(BitConverter.ToSingle(Sublists[i].SubArray(134, 4), 0), torqueUnits);
                        string barcode = GetBoolCorrespondingValue(BitConverter.ToBoolean(Sublists[i].SubArray(138, 1), 0));
                        float totalGangCount = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(139, 4), 0));
                        float currentGangCount = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(143, 4), 0));
                        float shutdownCode = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(147, 4), 0));
                        float pwmSpeedCommand = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(151, 4), 0));
                        float downShiftSpeed = RoundtoNearestValue(BitConverter.ToSingle(Sublists[i].SubArray(155, 4), 0));
                        float dualSlopeALowLimit = ConvertTorqueValue(BitConverter.ToSingle(Sublists[i].SubArray(163, 4), 0), torqueUnits);
                        float gradientLowLimit = ConvertTorqueValue(BitConverter.ToSingle(Sublists[i].SubArray(179, 4), 0), torqueUnits);
                        // The serial number field is 40 ASCII bytes; Trim('\0') removes NUL
                        // padding from both ends, so a short serial followed by zeros becomes just
                        // the serial text.
                        string toolSerialNumber = Encoding.ASCII.GetString(Sublists[i].SubArray(183, 40)).Trim('\0');
                        ushort plausibilityHighPass = BitConverter.ToUInt16(Sublists[i].SubArray(224, 2), 0);
                        ushort plausibilityLowPass = BitConverter.ToUInt16(Sublists[i].SubArray(226, 2), 0);
                        string unit = GetTorqueUnits(torqueUnits);
                        uint generalStepFlags = BitConverter.ToUInt32(Sublists[i].SubArray(232, 4), 0);

                        // The lowest byte of the flag word is the fault code, and each flag after it
                        // is one bit, from bit 8 up in the order below.
                        uint unusualFault = generalStepFlags & 255;
                        uint motorTorqueConstTest = (generalStepFlags >> 8) & 1;
                        uint freeSpeedTestPass = (generalStepFlags >> 9) & 1;
                        uint angleLowPass = (generalStepFlags >> 10) & 1;
                        uint angleHighPass = (generalStepFlags >> 11) & 1;
                        uint torqueLowPass = (generalStepFlags >> 12) & 1;
                        uint torqueHighPass = (generalStepFlags >> 13) & 1;
                        uint cyclePassFail = (generalStepFlags >> 14) & 1;
                        uint tareCompensation = (generalStepFlags >> 15) & 1;
                        uint dualSlopeBHighPass = (generalStepFlags >> 16) & 1;
                        uint dualSlopeBLowPass = (generalStepFlags >> 17) & 1;
                        uint dualSlopeAHighPass = (generalStepFlags >> 18) & 1;
                        uint dualSlopeALowPass = (generalStepFlags >> 19) & 1;
                        uint gradientHighPass = (generalStepFlags >> 20) & 1;
                        uint gradientLowPass = (generalStepFlags >> 21) & 1;
                        uint gradientHighLimitPass = (generalStepFlags >> 22) & 1;

                        string lastStep = GetBoolCorrespondingValue(BitConverter.ToBoolean(Sublists[i].SubArray(236, 1), 0));
                        // Unlike the field at offset 183, these 11 bytes are not trimmed, so any
                        // NUL bytes stay in the written text.
                        string toolSerialNumberUnicode = Encoding.ASCII.GetString(Sublists[i].SubArray(249, 11));

                        // Values are joined in one fixed order for every kept record. Numbers and
                        // the DateTime are turned into text with the current culture's formatting,
                        // and a null enum name from the lookups below becomes an empty field.
                        wr.WriteLine((i + 1) + "," + powerheadNumber + "," + PowerheadCycleNumber +
                            "," + configNumber + "," + stepNumber[0] + "," + stepType + "," + gradientLowLimitPass + "," + timeStampResult +
                            "," + cycleResult + "," + measuredTorque + "," + torqueResult + "," + measuredAngle +
                            "," + angleResult + "," + cycleTime + "," + totalGangTime + "," + strategy +
                            "," + torqueHighLimit + "," + torqueLowLimit + "," + angleHighLimit + "," +
                            angleLowLimit + "," + controlPoint + "," + totalGangCount + "," + currentGangCount + "," +
                            shutdownCode + "," + pwmSpeedCommand + "," + downShiftSpeed + "," + dualSlopeALowLimit + "," +
                            gradientLowLimit + "," + toolSerialNumber + "," + plausibilityHighPass + "," + plausibilityLowPass + "," +
                            unusualFault + "," + strategy + "," + angleLowPass + "," + angleHighPass + "," + torqueLowPass + "," +
                            torqueHighPass + "," + cyclePassFail + "," + tareCompensation + "," + dualSlopeBHighPass + "," +
                            dualSlopeBLowPass + "," + dualSlopeAHighPass + "," + dualSlopeALowPass + "," + gradientHighPass + "," +
                            gradientLowPass + "," + gradientHighLimitPass + "," + cycleResult + "," + finalSlope + "," + torqueAtSeat +
                            "," + angleAtSeat + "," + minDragTorque + "," + peakSlope + "," + peakTorque + "," +
                            averageDragTorque + "," + barcode + "," + unit + "," + lastStep + "," + toolSerialNumberUnicode +
                            "," + motorTorqueConstTest + "," + freeSpeedTestPass + "," + peakCurrent);

                    }
                }
            }

        }

        /// <summary>
        /// Treats value as whole seconds after 1970-01-01 and converts that instant with the
        /// machine's current time zone, so the same log can produce different dates on machines in
        /// different zones.
        /// </summary>
        private static DateTime GetDateTime(int value)
        {
            TimeSpan t = TimeSpan.FromTicks(value * TimeSpan.TicksPerSecond);
            DateTime TorqueUTC = new DateTime(1970, 1, 1).Add(t);
            return TimeZone.CurrentTimeZone.ToLocalTime(TorqueUTC);
        }

        /// <summary>
        /// Column titles for the first line of the file, written once before any record.
        /// </summary>
        private static string CreateHeader()
        {
            return "Record #,CycleNumber,PowerheadCycleNumber,PowerheadNumber,SpindleNumber,ConfigNumber,StepNumber," +
                    "TimeStamp,CycleResult,MeasuredTorque,TorqueResult,MeasuredAngle,AngleResult,PeakCurrent," +
                    "CycleTime,Strategy,TorqueHighLimit,TorqueLowLimit,AngleHighLimit,AngleLowLimit,ControlPoint,FinalSlope," +
                    "TorqueAtSeat,AngleAtSeat,MinDragTorque,PeakSlope,PeakCutInTorque,AverageDragTorque,Barcode,TotalGangCount,CurrentGangCount," +
                    "ShutdownCode,StepType,GradientLowLimitPass,GradientHighLimitPass,DualSlopeBLowPass,DualSlopeBHighPass," +
                    "DualSlopeALowPass,DualSlopeAHighPass,UnusualFault,MotorTorqueConstTest,FreeSpeedTestPass,AngleLowPass," +
                    "AngleHighPass,TorqueLowPass,TorqueHighPass,CyclePassFail,DownshiftSpeed,DualSlopeAHighLimit,DualSlopeALowLimit,DualSlopeBHighLimit,DualSlopeBLowLimit," +
                    "GradientHighLimit,GradientLowLimit,TareCompensation,TorqueUnits,LastStep,ToolSerialNumber,PlausibilityHighPass,PlausibilityLowPass,TotalAngle";
        }

        /// <summary>
        /// Multiplies by the factor for the given unit code, then rounds to two decimals. Example:
        /// 10 with code 1 gives 7.3756, which is written as 7.38.
        /// </summary>
        private static float ConvertTorqueValue(float value, uint torqueUnits)
        {
            switch (torqueUnits)
            {
                // Nm
                case 0:
                    return RoundtoNearestValue(value);
                // Ft-lb
                case 1:
                    return RoundtoNearestValue((float)(value * 0.73756));
                // in-lb
                case 2:
                    return RoundtoNearestValue((float)(value * 8.850745767380));
                // Kgm
                case 3:
                    return RoundtoNearestValue((float)(value * 0.1019716210));
                //Kgcm
                case 4:
                    return RoundtoNearestValue((float)(value * 10.19716212980));
                // Any unit code outside 0 to 4 yields 0 rather than an exception.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Rounds to two decimals with halves moving away from zero, so 1.125 becomes 1.13 and
        /// -1.125 becomes -1.13; the float is widened to double for Math.Round and narrowed back.
        /// </summary>
        private static float RoundtoNearestValue(float value)
        {
            return (float)(Math.Round(value, 2, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Pairs each byte with its index and groups by index / 279, so byte 300 falls into group
        /// 1. Groups come out in index order, and an empty source yields no records.
        /// </summary>
        private static Byte[][] SplitToSublists(Byte[] source)
        {
            return source
            .Select((x, i) => new { Index = i, Value = x })
            .GroupBy(x => x.Index / 279)
            .Select(x => x.Select(v => v.Value).ToArray()).ToArray();
        }

        /// <summary>
        /// Copies length elements starting at index into a new array; Array.Copy throws when the
        /// source has fewer than index + length elements.
        /// </summary>
        private static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Maps zero to Constants.Fail and any other value to Constants.Pass.
        /// </summary>
        private static string GetUForMTorCPFValues(uint value)
        {
            return value == 0 ? Constants.Fail : Constants.Pass;
        }
        /// <summary>
        /// Zero gives Constants.Off, anything else Constants.On.
        /// </summary>
        private static string GetCorrespondingValue(uint value)
        {
            return value == 0 ? Constants.Off : Constants.On;
        }

        private static string GetBoolCorrespondingValue(bool value)
        {
            return value ? Constants.Yes : Constants.No;
        }

        /// <summary>
        /// Used for the byte at offset 63: true gives Pass and false gives Fail.
        /// </summary>
        private static string GetCycleResult(bool value)
        {
            return value ? Constants.Pass : Constants.Fail;
        }

        /// <summary>
        /// Gives the unit label for the same codes ConvertTorqueValue accepts, with an empty string
        /// for any other code.
        /// </summary>
        private static string GetTorqueUnits(uint value)
        {
            switch (value)
            {
                // Nm
                case 0:
                    return Constants.NM;
                // Ft-lb
                case 1:
                    return Constants.FT;
                // in-lb
                case 2:
                    return Constants.IN;
                // Kgm
                case 3:
                    return Constants.KG;
                //Kgcm
                case 4:
                    return Constants.KGCM;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Enum.GetName returns null for a value with no member. Where two members share a value,
        /// as First and Invalid or Reverse and Last do, which name comes back is not fixed.
        /// </summary>
        private static string GetStrategy(uint value)
        {
            return Enum.GetName(typeof(StrategyEnum), value);
        }

        /// <summary>
        /// Only the first byte is used; 0 to 3 map to High, Low, Pass and Unknown, and other values
        /// give null.
        /// </summary>
        private static string GetAngleResult(byte[] value)
        {
            return Enum.GetName(typeof(AngleResultEnum), Convert.ToInt32(value[0]));
        }

        /// <summary>
        /// Same lookup as GetAngleResult, where code 3 means Fail instead of Unknown.
        /// </summary>
        private static string GetTorqueResult(byte[] value)
        {
            return Enum.GetName(typeof(TorqueResultEnum), Convert.ToInt32(value[0]));
        }

        /// <summary>
        /// A value of zero gives Constants.Invalid; anything else gives the float's text in the
        /// current culture.
        /// </summary>
        private static string GetDualSlopeLimitValues(float value)
        {
            return value == 0.0 ? Constants.Invalid : value.ToString();
        }

        #endregion
    }

    /// <summary>
    /// The implicit values 0 to 3 are the codes read from the log, so reordering members changes
    /// the decoded names.
    /// </summary>
    public enum AngleResultEnum { High, Low, Pass, Unknown }
    public enum TorqueResultEnum { High, Low, Pass, Fail }

    /// <summary>
    /// Members after Invalid count up from 0, so Engage is 0 and Reverse is 11; First, Invalid and
    /// Last repeat values already in use.
    /// </summary>
    public enum StrategyEnum
    {
        First = -1,
        Invalid = -1,
        Engage,
        Torque,
        Angle,
        Yield,
        Retorque,
        Backout,
        Delay,
        Jog,
        PrevailingTorque,
        DragTorque,
        Bypass,
        Reverse,
        Last = 11,
    }
}
