/*
 * Tests turn hand-built binary cycle-log records into CSV rows and check chosen columns, then
 * check that an FTP download from a port with no listener returns an error text and leaves no
 * file. Each test gets its own temporary folder, created in the constructor and deleted in
 * Dispose. The CSV writer is reached by reflection, and its output file is read back and split
 * into columns.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ObdaVel.Helpers;
using Xunit;

namespace ObdaVel.Tests
{
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into its own randomly
        /// named folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public DownloadTests()
        {
            Directory.CreateDirectory(folder);
            // Fixing the culture means expected texts such as "7.38" do not vary with the
            // machine's regional settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            // The recursive delete also removes the CSV and any download output left in the
            // folder.
            Directory.Delete(folder, true);
        }

        // One 279-byte record with the fields at the offsets CycleLogParser reads.
        private static byte[] Record(uint cycleNumber, float torque, uint torqueUnits, uint strategy, bool pass, string serial)
        {
            // Bytes that are not set stay zero, so every other field reads as zero. Torque is
            // written at both 64 and 90.
            byte[] record = new byte[279];
            BitConverter.GetBytes(cycleNumber).CopyTo(record, 32);
            record[63] = (byte)(pass ? 1 : 0);
            BitConverter.GetBytes(torque).CopyTo(record, 64);
            BitConverter.GetBytes(torque).CopyTo(record, 90);
            BitConverter.GetBytes(strategy).CopyTo(record, 86);
            Encoding.ASCII.GetBytes(serial).CopyTo(record, 183);
            BitConverter.GetBytes(torqueUnits).CopyTo(record, 228);
            return record;
        }

        // CreateCycleLogCSVFile calls WPF's MessageBox, which Mono can't compile, so its writer is called.
        private string[][] WriteCsv(params byte[][] records)
        {
            MemoryStream log = new MemoryStream();
            foreach (byte[] record in records)
            {
                log.Write(record, 0, record.Length);
            }
            string csv = Path.Combine(folder, "cyclelog.csv");
            // The private static DownloadLog takes the output path and the whole log as one byte
            // array, and writes the CSV file at that path.
            typeof(CycleLogParser).GetMethod("DownloadLog", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { csv, log.ToArray() });
            // Each line becomes its columns. Row 0 is the header and later rows follow the
            // records.
            return Array.ConvertAll(File.ReadAllLines(csv), line => line.Split(','));
        }

        [Fact]
        public void CycleLogBecomesOneCsvLinePerRecordSkippingEmptySlots()
        {
            // The middle record has cycle number 0, which makes it an empty slot. It must produce
            // no row.
            string[][] csv = WriteCsv(
                Record(5, 10f, 1, 1, true, "SN123"),
                Record(0, 10f, 1, 1, true, "EMPTY"),
                Record(7, 20f, 0, 2, false, "SN456"));

            // The header plus two rows means the empty slot was dropped.
            Assert.Equal(3, csv.Length);
            Assert.Equal("Record #", csv[0][0]);
            Assert.Equal(new[] { "1", "Pass", "7.38", "Torque", "SN123", "Ft-lbs" },
                new[] { csv[1][0], csv[1][8], csv[1][9], csv[1][15], csv[1][28], csv[1][55] });
            // Column 0 is "3" here, so the record number counts slots in the log, not rows written
            // or cycle numbers. Units code 0 leaves 20 unchanged and shows "Nm".
            Assert.Equal(new[] { "3", "Fail", "20", "Angle", "SN456", "Nm" },
                new[] { csv[2][0], csv[2][8], csv[2][9], csv[2][15], csv[2][28], csv[2][55] });
        }

        [Fact]
        public void CycleNumberSeatAndPeakTorquesAndEachStepFlagKeepTheirOwnValues()
        {
            byte[] record = Record(42, 10f, 1, 1, true, "SN123");
            // The ushort at offset 48 should appear as column 3.
            BitConverter.GetBytes((ushort)7).CopyTo(record, 48);
            BitConverter.GetBytes(10f).CopyTo(record, 114);
            // Both peak torques go through the same unit handling as the main torque: with units
            // code 1, 10 becomes 7.38 and 20 becomes 14.75.
            BitConverter.GetBytes(20f).CopyTo(record, 130);
            // Fault code 5, MotorTorqueConstTest (bit 8) and CyclePassFail (bit 14).
            BitConverter.GetBytes(5u | 1u << 8 | 1u << 14).CopyTo(record, 232);
            string[] line = WriteCsv(record)[1];

            Assert.Equal(new[] { "42", "7", "7.38", "14.75" }, new[] { line[2], line[3], line[48], line[52] });
            // UnusualFault, AngleLowPass, CyclePassFail, MotorTorqueConstTest, FreeSpeedTestPass.
            Assert.Equal(new[] { "5", "0", "1", "1", "0" }, new[] { line[31], line[33], line[37], line[58], line[59] });
        }

        [Fact]
        public void UnknownTorqueUnitGivesZeroTorqueAndNoUnit()
        {
            // Units code 9 matches neither 0 nor 1.
            string[] line = WriteCsv(Record(5, 10f, 9, 1, true, "SN123"))[1];

            Assert.Equal("0", line[9]);
            Assert.Equal("0", line[16]);
            // The unit column is empty rather than missing, so the row keeps its width.
            Assert.Equal("", line[55]);
        }

        [Fact]
        public void DownloadFromAClosedPortReturnsTheErrorAndWritesNoCsv()
        {
            // Binding to port 0 yields a free port. Stopping the listener leaves nothing there, so
            // the connection is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The method reports its result as a status string, where "Success" means the file was
            // downloaded.
            string status = FTPFileDownloader.DownloadFileViaFTP("ftp://127.0.0.1:" + port + Constants.FileName,
                Constants.UserName, Constants.Pwd, Path.Combine(folder, "out"));

            Assert.NotEqual("Success", status);
            Assert.False(string.IsNullOrEmpty(status));
            // No partial "out" file may remain after the failure.
            Assert.Empty(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
        }
    }
}
